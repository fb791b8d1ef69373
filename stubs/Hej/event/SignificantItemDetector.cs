// Plain stand-in for the core engine's SignificantItemDetector: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.value;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Hej.@event
{
    /// <summary>Decides whether an item counts as content for xsl:on-empty and xsl:on-non-empty.</summary>
    public static class SignificantItemDetector
    {
        /// <summary>
        /// False for a zero-length text node or atomic value and for a document node with no
        /// children; true for every other item.
        /// </summary>
        public static bool isSignificant(Item item)
        {
            if (item is NodeInfo node)
            {
                int kind = node.getNodeKind();
                if (kind == Type.TEXT)
                {
                    return node.getStringValue().Length != 0;
                }
                if (kind == Type.DOCUMENT)
                {
                    return node.hasChildNodes();
                }
                return true;
            }
            if (item is AtomicValue)
            {
                return item.getStringValue().Length != 0;
            }
            return true;
        }
    }
}
