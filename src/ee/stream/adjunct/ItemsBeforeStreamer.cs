/*
 * Streams saxon:items-before by passing items until the supplied predicate first returns true.
 * That item and every item after it are not passed.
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
    /// Streaming adjunct for the saxon:items-before() function
    /// </summary>
    public class ItemsBeforeStreamer : FilterFnStreamer
	{

        public override Filter makeFilter(XPathContext context, ItemFeed @out) {
            // Argument 1 is evaluated once per filter to get the predicate function, which is then
            // called for each item.
            Function function =
                    (Function) ((SystemFunctionCall) getExpression()).getArg(1).evaluateItem(context);
            return new ItemsBeforeFilter(context, function);
        }

        private class ItemsBeforeFilter : Filter {
            private XPathContext context;
            private Function function;

            public ItemsBeforeFilter(XPathContext context, Function function)
            {
                this.context = context;
                this.function = function;
                found = false;
            }

            internal bool found;
            /// <summary>
            /// The predicate's result is the head of the sequence it returns, read as a boolean.
            /// Example: if it first holds for item 3, items 1 and 2 get MATCHES, and item 3 and any
            /// later call get DONE.
            /// </summary>
            public FilterResult matches(Item item, int position)  {
                if (found) {
                    return FilterResult.DONE;
                } else if (((BooleanValue) function.call(context, new Sequence[]{item}).head()).getBooleanValue()) {
                    found = true;
                    return FilterResult.DONE;
                } else {
                    return FilterResult.MATCHES;
                }
            }
        }

    }

}
