// Plain stand-in for the core engine's ExpressionAction delegate: only the members that src/ uses.

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for an action applied to each expression of a tree; returning true stops the walk.</summary>
    public delegate bool ExpressionAction(Expression expression, object result);
}
