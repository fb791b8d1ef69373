using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for a filter expression E[P]: the predicate is evaluated for each item of the
    /// streamed base expression, with that item as context item and its position as context position
    /// (the predicate must be motionless). A numeric predicate selects the item at that position, after
    /// which no more input is needed.
    /// </summary>
    public class FilterExpressionAdjunct : FilteringAdjunct
    {
        public override FeedMaker getFeedMaker(int arg)
        {
            return arg == 0 ? this : getDefaultFeedMaker(arg);
        }

        public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out)
        {
            Expression predicate = ((FilterExpression)getExpression()).getFilter();
            return new FilteringFeed.FilterLambda((item, position) =>
            {
                XPathContext c = context.newMinorContext();
                c.setCurrentIterator(new ManualIterator(item, position));
                SequenceIterator result = predicate.iterate(c);
                Item first = result.next();
                if (first is NumericValue && result.next() == null)
                {
                    double wanted = ((NumericValue)first).getDoubleValue();
                    if (wanted == position)
                    {
                        return FilteringFeed.FilterResult.MATCHES;
                    }
                    return wanted < position ? FilteringFeed.FilterResult.DONE : FilteringFeed.FilterResult.SKIP;
                }
                return ExpressionTool.effectiveBooleanValue(predicate.iterate(c))
                    ? FilteringFeed.FilterResult.MATCHES
                    : FilteringFeed.FilterResult.SKIP;
            });
        }
    }
}
