using Saxon.Eej.ee.stream.om;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// Passes on the nodes selected as content of a node being constructed, dropping zero-length text
    /// nodes, which add nothing to simple content.
    /// </summary>
    public class SimpleContentFeed : ItemFeed
    {
        public SimpleContentFeed(ItemFeed result) : base(result, (XPathContext)null)
        {
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            return getResultFeed().startSelectedParentNode(node, locationId);
        }

        public override void endSelectedParentNode(Location locationId)
        {
            getResultFeed().endSelectedParentNode(locationId);
        }

        public override void append(Item item)
        {
            if (Saxon.Hej.expr.AdjacentTextNodeMerger.isTextNode(item) && item.getUnicodeStringValue().isEmpty())
            {
                return;
            }
            getNextOutputter().append(item);
        }
    }
}
