// Plain stand-in for the core engine's ArithmeticExpression class: only the members that src/ uses.

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an arithmetic expression: operands, operator and the calculator chosen for it.</summary>
    public class ArithmeticExpression : BinaryExpression
    {
        private Calculator calculator;

        public ArithmeticExpression(Expression p0, int op, Expression p1) : base(p0, op, p1)
        {
        }

        public void setCalculator(Calculator calculator)
        {
            this.calculator = calculator;
        }
    }
}
