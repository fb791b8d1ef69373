// Plain stand-in for the core engine's UnaryExpression class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an expression with a single operand.</summary>
    public abstract class UnaryExpression : Expression
    {
        private readonly Operand operand;

        public UnaryExpression(Expression p0)
        {
            operand = new Operand(this, p0, getOperandRole());
        }

        protected virtual OperandRole getOperandRole()
        {
            return OperandRole.SAME_FOCUS_ACTION;
        }

        public Operand getOperand()
        {
            return operand;
        }

        public Expression getBaseExpression()
        {
            return operand.getChildExpression();
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(operand);
        }

        public override string toShortString()
        {
            return getExpressionName() + "(" + getBaseExpression().toShortString() + ")";
        }
    }
}
