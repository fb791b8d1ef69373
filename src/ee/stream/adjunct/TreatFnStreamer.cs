/*
 * Streams the treat expression by putting a CardinalityCheckingFeed, built from that expression,
 * in front of the downstream feed.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming implementation of the treat(E, T) operation
    /// </summary>
    public class TreatFnStreamer : TransmissionAdjunct, FeedMaker
    {

        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed outputItemFeed, XPathContext context)
        {
            // Each call builds a new feed bound to the given context.
            return new CardinalityCheckingFeed(getExpression(), outputItemFeed, context);
        }
    }
}
