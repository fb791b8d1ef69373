// Plain stand-in for the core engine's ComparisonExpression interface: only the members that src/ uses.
using Saxon.Hej.expr.sort;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a comparison between two operands.</summary>
    public interface ComparisonExpression
    {
        Expression getLhsExpression();
        Expression getRhsExpression();
        AtomicComparer getAtomicComparer();
        int getSingletonOperator();
        bool convertsUntypedToOther();
    }
}
