// Plain stand-in for the core engine's LookupExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a lookup expression E?K on maps and arrays: it keeps its two operands.</summary>
    public class LookupExpression : BinaryExpression
    {
        public LookupExpression(Expression start, Expression step) : base(start, Token.QMARK, step)
        {
        }
    }
}
