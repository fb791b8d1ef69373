// Plain stand-in for the core engine's EmptyTextNodeRemover class: only the members that src/ uses.

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the removal of zero-length text nodes from the operand.</summary>
    public class EmptyTextNodeRemover : UnaryExpression
    {
        public EmptyTextNodeRemover(Expression p0) : base(p0)
        {
        }
    }
}
