// Plain stand-in for the core engine's SquareArrayConstructor: only the members that src/ uses.
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Hej.ma.arrays
{
    /// <summary>The expression [a, b, c]: an array with one member per operand, each member being the operand's value.</summary>
    public class SquareArrayConstructor : Expression
    {
        private readonly List<Operand> members;

        public SquareArrayConstructor(IList<Expression> children)
        {
            members = children.Select(c => new Operand(this, c, OperandRole.NAVIGATE)).ToList();
        }

        public override IEnumerable<Operand> operands()
        {
            return members;
        }

        public override string getExpressionName()
        {
            return "SquareArrayConstructor";
        }

        public override int getImplementationMethod()
        {
            return EVALUATE_METHOD;
        }

        protected internal override int computeCardinality()
        {
            return StaticProperty.EXACTLY_ONE;
        }

        public override ItemType getItemType()
        {
            return ArrayItemType.ANY_ARRAY_TYPE;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            SquareArrayConstructor c = new SquareArrayConstructor(members.Select(m => m.getChildExpression().copy(rebindings)).ToList());
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }

        /// <summary>Evaluates each operand to a (grounded) member.</summary>
        public override Item evaluateItem(XPathContext context)
        {
            List<GroundedValue> values = new List<GroundedValue>(members.Count);
            foreach (Operand m in members)
            {
                values.Add(SequenceExtent.from(m.getChildExpression().iterate(context)));
            }
            return new SimpleArrayItem(values);
        }

        public override string toShortString()
        {
            return "[" + string.Join(", ", members.Select(m => m.getChildExpression().toShortString())) + "]";
        }
    }
}
