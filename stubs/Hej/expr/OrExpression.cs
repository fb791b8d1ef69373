// Plain stand-in for the core engine's OrExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an "or" expression.</summary>
    public class OrExpression : BooleanExpression
    {
        public OrExpression(Expression p1, Expression p2) : base(p1, Token.OR, p2)
        {
        }
    }
}
