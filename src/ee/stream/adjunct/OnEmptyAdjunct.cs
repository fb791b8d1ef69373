using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for xsl:on-empty: its content passes through unchanged; whether it is used at all is decided by the enclosing conditional block, which sees the rest of the block's content.
    /// </summary>
    public class OnEmptyAdjunct : TransmissionAdjunct
    {
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed outputItemFeed, XPathContext context)
        {
            return new FilteringFeed(watchManager, outputItemFeed, context, FilteringFeed.TransparentFilter);
        }
    }
}
