// Plain stand-in for the core engine's AdjacentTextNodeMerger class: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the merging of adjacent text nodes in the operand.</summary>
    public class AdjacentTextNodeMerger : UnaryExpression
    {
        public AdjacentTextNodeMerger(Expression p0) : base(p0)
        {
        }

        public static bool isTextNode(Item item)
        {
            return item is NodeInfo && ((NodeInfo)item).getNodeKind() == Saxon.Hej.type.Type.TEXT;
        }
    }
}
