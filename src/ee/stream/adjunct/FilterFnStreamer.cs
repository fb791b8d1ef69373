using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for fn:filter(): the items of the streamed first argument for which the
    /// function given as second argument returns true are passed on. It is also the base of the
    /// adjuncts for the saxon:items-* functions, which decide differently.
    /// </summary>
    public class FilterFnStreamer : FilteringAdjunct
    {
        public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out)
        {
            Function function = (Function)((SystemFunctionCall)getExpression()).getArg(1).evaluateItem(context);
            return new FilteringFeed.FilterLambda((item, position) =>
            {
                Sequence result = function.call(context, new Sequence[] { item });
                Item first = result.head();
                if (!(first is BooleanValue) || (result is GroundedValue && ((GroundedValue)result).getLength() != 1))
                {
                    throw new XPathException("The function supplied to filter() must return a single boolean value", "XPTY0004");
                }
                return ((BooleanValue)first).getBooleanValue()
                    ? FilteringFeed.FilterResult.MATCHES
                    : FilteringFeed.FilterResult.SKIP;
            });
        }
    }
}
