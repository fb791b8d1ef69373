// Plain stand-in for the core engine's BinaryExpression class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an expression with two operands and an operator (a Token code).</summary>
    public abstract class BinaryExpression : Expression
    {
        private readonly Operand lhs;
        private readonly Operand rhs;
        protected int @operator;

        public BinaryExpression(Expression p0, int op, Expression p1)
        {
            @operator = op;
            lhs = new Operand(this, p0, getOperandRole(0));
            rhs = new Operand(this, p1, getOperandRole(1));
        }

        protected virtual OperandRole getOperandRole(int arg)
        {
            return OperandRole.SINGLE_ATOMIC;
        }

        public Expression getLhsExpression()
        {
            return lhs.getChildExpression();
        }

        public Expression getRhsExpression()
        {
            return rhs.getChildExpression();
        }

        public void setRhsExpression(Expression child)
        {
            rhs.setChildExpression(child);
        }

        public int getOperator()
        {
            return @operator;
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(lhs, rhs);
        }

        public override string toShortString()
        {
            return getLhsExpression().toShortString() + " " + Token.tokens[@operator] + " " + getRhsExpression().toShortString();
        }
    }
}
