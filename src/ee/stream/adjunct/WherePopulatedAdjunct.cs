using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for xsl:where-populated: each item of the content is built whole (a streamed
    /// node being copied) and passed on only if it is not "empty": a document or element node with no
    /// children, another node with a zero-length string value, or an atomic value whose string value
    /// is zero-length, is dropped.
    /// </summary>
    public class WherePopulatedAdjunct : TransmissionAdjunct
    {
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed outputItemFeed, XPathContext context)
        {
            return new PopulatedFeed(outputItemFeed, context);
        }

        private sealed class PopulatedFeed : GroundedItemFeed
        {
            public PopulatedFeed(ItemFeed result, XPathContext context) : base(result, context)
            {
            }

            private static bool isEmpty(Item item)
            {
                if (item is NodeInfo node)
                {
                    int kind = node.getNodeKind();
                    if (kind == Type.DOCUMENT || kind == Type.ELEMENT)
                    {
                        return !node.hasChildNodes();
                    }
                    return node.getUnicodeStringValue().isEmpty();
                }
                if (item is Saxon.Hej.value.AtomicValue)
                {
                    return item.getUnicodeStringValue().isEmpty();
                }
                return false;
            }

            public override void append(Item item)
            {
                if (!isEmpty(item))
                {
                    getNextOutputter().append(item);
                }
            }
        }
    }
}
