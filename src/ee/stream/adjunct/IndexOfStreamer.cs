using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for fn:index-of() over a streamed (atomized) first argument: each value is
    /// compared with the search value as it arrives, and its position is sent on if they are equal.
    /// The comparison is the function's own, applied to the one value.
    /// </summary>
    public class IndexOfStreamer : StreamingAdjunct, FeedMaker
    {
        public override FeedMaker getFeedMaker(int arg)
        {
            return arg == 0 ? this : getDefaultFeedMaker(arg);
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new IndexOfFeed((SystemFunctionCall)getExpression(), @out, context);
        }

        private sealed class IndexOfFeed : AtomicItemFeed
        {
            private long position;

            public IndexOfFeed(SystemFunctionCall call, ItemFeed result, XPathContext context) : base(call, result, context)
            {
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                position = 0;
            }

            public override void append(Item item)
            {
                position++;
                if (hasFailed())
                {
                    return;
                }
                SystemFunctionCall call = (SystemFunctionCall)getExpression();
                Operand operand = call.getOperanda().getOperand(0);
                Expression original = operand.getChildExpression();
                operand.setChildExpression(Literal.makeLiteral((AtomicValue)item, original));
                try
                {
                    // On a single value, index-of gives (1) if it equals the search value, () if not.
                    if (call.iterate(getContext()).next() != null)
                    {
                        getNextOutputter().append(Int64Value.makeIntegerValue(position));
                    }
                }
                catch (XPathException e)
                {
                    dynamicError(e);
                }
                finally
                {
                    operand.setChildExpression(original);
                }
            }
        }
    }
}
