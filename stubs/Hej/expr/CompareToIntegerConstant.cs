// Plain stand-in for the core engine's CompareToIntegerConstant class: only the members that src/ uses.
using Saxon.Hej.expr.sort;
using Saxon.Hej.value;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a comparison of a numeric operand with an integer constant.</summary>
    public class CompareToIntegerConstant : CompareToConstant
    {
        private readonly long comparand;

        public CompareToIntegerConstant(Expression operand, int op, long comparand) : base(operand)
        {
            @operator = op;
            this.comparand = comparand;
        }

        public long getComparand()
        {
            return comparand;
        }

        public override Expression getRhsExpression()
        {
            return Literal.makeLiteral(new Int64Value(comparand));
        }

        public override AtomicComparer getAtomicComparer()
        {
            return NumericComparer.getInstance();
        }
    }
}
