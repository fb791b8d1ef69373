// Plain stand-in for the core engine's CompareToConstant class: only the members that src/ uses.
using Saxon.Hej.expr.sort;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a comparison of an operand with a constant.</summary>
    public abstract class CompareToConstant : UnaryExpression, ComparisonExpression
    {
        protected int @operator;

        public CompareToConstant(Expression p0) : base(p0)
        {
        }

        public Expression getLhsExpression()
        {
            return getBaseExpression();
        }

        public abstract Expression getRhsExpression();

        public abstract AtomicComparer getAtomicComparer();

        public int getSingletonOperator()
        {
            return @operator;
        }

        public bool convertsUntypedToOther()
        {
            return false;
        }
    }
}
