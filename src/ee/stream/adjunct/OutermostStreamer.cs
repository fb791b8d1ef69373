using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for fn:outermost(): of the streamed nodes, which arrive in document order, a
    /// node is passed on only if no node passed on before it is still open (that is, is one of its
    /// ancestors).
    /// </summary>
    public class OutermostStreamer : StreamingAdjunct, FeedMaker
    {
        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new OutermostFeed(@out, context);
        }

        private sealed class OutermostFeed : ItemFeed
        {
            /// <summary>For each selected node still open, whether it was passed on.</summary>
            private readonly Stack<bool> passed = new Stack<bool>();

            public OutermostFeed(ItemFeed result, XPathContext context) : base(result, context)
            {
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                if (passed.Count == 0)
                {
                    passed.Push(true);
                    return getResultFeed().startSelectedParentNode(node, locationId);
                }
                passed.Push(false);
                return null;
            }

            public override void endSelectedParentNode(Location locationId)
            {
                if (passed.Pop())
                {
                    getResultFeed().endSelectedParentNode(locationId);
                }
            }

            public override void append(Item item)
            {
                if (passed.Count == 0)
                {
                    getNextOutputter().append(item);
                }
            }
        }
    }
}
