// Plain stand-in for the core engine's SubscriptExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the selection of the item at a given position of a sequence, E[n].</summary>
    public class SubscriptExpression : BinaryExpression
    {
        public SubscriptExpression(Expression @base, Expression subscript) : base(@base, Token.LSQB, subscript)
        {
        }

        public Expression getSubscriptExpression()
        {
            return getRhsExpression();
        }
    }
}
