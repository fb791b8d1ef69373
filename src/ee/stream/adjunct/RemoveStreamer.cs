using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for fn:remove(): every item of the streamed first argument is passed on
    /// except the one at the given position.
    /// </summary>
    public class RemoveStreamer : FilteringAdjunct
    {
        public override FeedMaker getFeedMaker(int arg)
        {
            return arg == 0 ? this : getDefaultFeedMaker(arg);
        }

        public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out)
        {
            NumericValue pos = (NumericValue)((SystemFunctionCall)getExpression()).getArg(1).evaluateItem(context);
            long removed = pos.isWholeNumber() ? pos.longValue() : -1;
            return new FilteringFeed.FilterLambda((item, position) =>
                position == removed ? FilteringFeed.FilterResult.SKIP : FilteringFeed.FilterResult.MATCHES);
        }
    }
}
