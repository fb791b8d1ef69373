/*
 * Streams saxon:items-until by passing items up to and including the first one for which the
 * supplied predicate returns true.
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
    /// Streaming adjunct for the saxon:items-until() function
    /// </summary>
    public class ItemsUntilStreamer : FilterFnStreamer
	{

        public override Filter makeFilter(XPathContext context, ItemFeed @out) {
            // Argument 1 is evaluated once per filter to get the predicate function, which is then
            // called for each item.
            Function function =
                    (Function) ((SystemFunctionCall) getExpression()).getArg(1).evaluateItem(context);
            return new ItemsUntilFilter(context, function);
        }

        private class ItemsUntilFilter : Filter {
            private XPathContext context;
            private Function function;

            public ItemsUntilFilter(XPathContext context, Function function)
            {
                this.context = context;
                this.function = function;
                found = false;
            }

            internal bool found;
            public FilterResult matches(Item item, int position)  {
                if (found) {
                    return FilterResult.DONE;
                } else {
                    // The matching item is still passed; only calls after it get DONE. Example: if
                    // the predicate first holds for item 3, items 1 to 3 get MATCHES and items 4
                    // onward get DONE.
                    if (((BooleanValue) function.call(context, new Sequence[]{item}).head()).getBooleanValue()) {
                        found = true;
                    }
                    return FilterResult.MATCHES;
                }
            }
        }
    }

}
