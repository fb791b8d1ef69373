using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for fn:reverse(): the items of the streamed argument (streamed nodes being
    /// copied) are kept until the end and then sent on in reverse order.
    /// </summary>
    public class ReverseStreamer : StreamingAdjunct, FeedMaker
    {
        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new ReversingFeed(@out, context);
        }

        private sealed class ReversingFeed : GroundedItemFeed
        {
            private readonly List<Item> items = new List<Item>();

            public ReversingFeed(ItemFeed result, XPathContext context) : base(result, context)
            {
            }

            public override void append(Item item)
            {
                items.Add(item);
            }

            public override void close()
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    getNextOutputter().append(items[i]);
                }
                items.Clear();
                getNextOutputter().close();
            }
        }
    }
}
