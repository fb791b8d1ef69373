/*
 * Streams saxon:items-after by skipping items until the supplied predicate first returns true,
 * then passing every later item. The item that satisfies the predicate is itself skipped.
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
    /// Streaming adjunct for the saxon:items-after() function
    /// </summary>
    public class ItemsAfterStreamer : FilterFnStreamer
	{

        /// <summary>
        /// Argument 1 is evaluated once per filter to get the predicate function, which is then
        /// called for each item.
        /// </summary>
        public override Filter makeFilter(XPathContext context, ItemFeed @out) {
            Function function =
                    (Function) ((SystemFunctionCall) getExpression()).getArg(1).evaluateItem(context);
            return new ItemsAfterFilter(context, function);
        }

        private class ItemsAfterFilter : Filter {
            private XPathContext context;
            private Function function;

            public ItemsAfterFilter(XPathContext context, Function function)
            {
                this.context = context;
                this.function = function;
                started = false;
            }

            internal bool started;
            /// <summary>
            /// Once started, the predicate is no longer called. Example: if it first holds for item
            /// 3, items 1 to 3 get SKIP and items 4 onward get MATCHES.
            /// </summary>
            public FilterResult matches(Item item, int position)  {
                if (started) {
                    return FilterResult.MATCHES;
                } else {
                    if (((BooleanValue) function.call(context, new Sequence[]{item}).head()).getBooleanValue()) {
                        started = true;
                    }
                    return FilterResult.SKIP;
                }
            }
        }
    }

}
