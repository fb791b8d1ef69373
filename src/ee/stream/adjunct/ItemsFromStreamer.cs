/*
 * Streams saxon:items-from by skipping items until the supplied predicate first returns true, then
 * passing that item and all the items after it.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Filter = Saxon.Eej.ee.stream.feed.FilteringFeed.Filter;
using FilterResult = Saxon.Eej.ee.stream.feed.FilteringFeed.FilterResult;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for the saxon:items-from() function
    /// </summary>
    public class ItemsFromStreamer : FilterFnStreamer
	{

        public override Filter makeFilter(XPathContext context, ItemFeed @out) {
            // Argument 1 is evaluated once per filter to get the predicate function, which is then
            // called for each item.
            Function function =
                    (Function) ((SystemFunctionCall) getExpression()).getArg(1).evaluateItem(context);
            return new ItemsFromFilter(context, function);
        }

        private class ItemsFromFilter : Filter {
            private XPathContext context;
            private Function function;

            public ItemsFromFilter(XPathContext context, Function function)
            {
                this.context = context;
                this.function = function;
                started = false;
            }

            internal bool started;
            public FilterResult matches(Item item, int position)  {
                // Because of the short-circuit, the predicate is not called once started. Example:
                // if it first holds for item 3, items 1 and 2 get SKIP and items 3 onward get
                // MATCHES.
                if (started || ((BooleanValue) function.call(context, new Sequence[]{item}).head()).getBooleanValue()) {
                    started = true;
                    return FilterResult.MATCHES;
                } else {
                    return FilterResult.SKIP;
                }
            }
        }
    }

}
