// Plain stand-in for the core engine's FilterExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;
using Saxon.Hej.type;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a filter expression E[P]: it keeps the base, the filter and the flags
    /// that static analysis sets.</summary>
    public class FilterExpression : BinaryExpression
    {
        /// <summary>Reference count marker (see Configuration.makeClosure) for a variable that is
        /// only used in filter expressions, so its value may be made searchable.</summary>
        public const int FILTERED = 10000;

        public static readonly OperandRole FILTER_PREDICATE =
            new OperandRole(OperandRole.USES_NEW_FOCUS | OperandRole.HIGHER_ORDER, OperandUsage.INSPECTION, SequenceType.ANY_SEQUENCE);

        private bool filterIsPositional;
        private bool doNotIndex;

        public FilterExpression(Expression @base, Expression filter) : base(@base, Token.LSQB, filter)
        {
        }

        protected override OperandRole getOperandRole(int arg)
        {
            return arg == 0 ? OperandRole.FOCUS_CONTROLLING_SELECT : FILTER_PREDICATE;
        }

        public Expression getBase()
        {
            return getLhsExpression();
        }

        public Expression getSelectExpression()
        {
            return getLhsExpression();
        }

        public Expression getFilter()
        {
            return getRhsExpression();
        }

        public bool isFilterIsPositional()
        {
            return filterIsPositional;
        }

        /// <summary>Whether the filter may depend on the position of items: needs static type analysis.</summary>
        public bool isPositional(TypeHierarchy th)
        {
            throw needsEngine("FilterExpression.isPositional");
        }

        public void disableIndexing()
        {
            doNotIndex = true;
        }

        public override string getExpressionName()
        {
            return "filter";
        }

        public override string toShortString()
        {
            return getBase().toShortString() + "[" + getFilter().toShortString() + "]";
        }
    }
}
