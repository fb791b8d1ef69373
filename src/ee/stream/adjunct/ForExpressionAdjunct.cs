using System.Linq;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for a "for" expression whose input sequence is streamed: for each item as it
    /// arrives (a streamed node being copied), the range variable is bound to it and the return
    /// expression is evaluated.
    /// </summary>
    public class ForExpressionAdjunct : StreamingAdjunct, FeedMaker
    {
        public override FeedMaker getFeedMaker(int arg)
        {
            ForExpression exp = (ForExpression)getExpression();
            return exp.operands().ElementAtOrDefault(arg) == exp.getSequenceOp() ? this : getDefaultFeedMaker(arg);
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new ForFeed((ForExpression)getExpression(), @out, context);
        }

        private sealed class ForFeed : GroundedItemFeed
        {
            public ForFeed(ForExpression exp, ItemFeed result, XPathContext context) : base(exp, result, context)
            {
            }

            public override void append(Item item)
            {
                if (hasFailed())
                {
                    return;
                }
                ForExpression exp = (ForExpression)getExpression();
                try
                {
                    getContext().setLocalVariable(exp.getLocalSlotNumber(), item);
                    processItems(exp.getAction().iterate(getContext()), getNextOutputter());
                }
                catch (XPathException e)
                {
                    dynamicError(e);
                }
            }
        }
    }
}
