// Plain stand-in for the core engine's VennExpression class: only the members that src/ uses.

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a union, intersect or except expression (operator Token.UNION ...).</summary>
    public class VennExpression : BinaryExpression
    {
        public VennExpression(Expression p1, int op, Expression p2) : base(p1, op, p2)
        {
        }

        public override string getExpressionName()
        {
            return "venn";
        }
    }
}
