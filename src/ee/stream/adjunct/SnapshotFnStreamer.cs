using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for fn:snapshot(): each streamed node of the argument is copied together with
    /// its ancestors as it streams past.
    /// </summary>
    public class SnapshotFnStreamer : ComposingAdjunct, FeedMaker
    {
        public override ItemFeed makeComposingAction(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new SnapshotFeed(@out, context);
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return makeComposingAction(watchManager, @out, context);
        }
    }
}
