using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Base of the adjuncts for expressions that pass on some of the items of their streamed operand
    /// unchanged, such as subsequence(), tail expressions and subscripts: each supplies a filter that
    /// decides, item by item, whether to pass the item on, skip it, or stop reading.
    /// </summary>
    public abstract class FilteringAdjunct : TransmissionAdjunct, FeedMaker
    {
        /// <summary>
        /// Makes the filter applied to the items of the streamed operand. Null passes every item.
        /// </summary>
        public abstract FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out);

        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            FilteringFeed.Filter filter = makeFilter(context, @out);
            return new FilteringFeed(watchManager, @out, context, filter ?? FilteringFeed.TransparentFilter);
        }
    }
}
