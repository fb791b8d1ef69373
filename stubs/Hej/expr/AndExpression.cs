// Plain stand-in for the core engine's AndExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an "and" expression.</summary>
    public class AndExpression : BooleanExpression
    {
        public AndExpression(Expression p1, Expression p2) : base(p1, Token.AND, p2)
        {
        }
    }
}
