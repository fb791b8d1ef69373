using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for xsl:sequence: the items and streamed nodes of its operand are passed
    /// through unchanged.
    /// </summary>
    public class SequenceInstrAdjunct : TransmissionAdjunct
    {
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed outputItemFeed, XPathContext context)
        {
            return new FilteringFeed(watchManager, outputItemFeed, context, FilteringFeed.TransparentFilter);
        }
    }
}
