using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for xsl:on-non-empty: its content passes through unchanged; whether it is used at all is decided by the enclosing conditional block, which holds it back until the rest of the block's content proves non-empty.
    /// </summary>
    public class OnNonEmptyAdjunct : TransmissionAdjunct
    {
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed outputItemFeed, XPathContext context)
        {
            return new FilteringFeed(watchManager, outputItemFeed, context, FilteringFeed.TransparentFilter);
        }
    }
}
