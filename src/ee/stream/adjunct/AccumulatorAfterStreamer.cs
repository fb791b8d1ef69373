using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for accumulator-after(): the value of an accumulator after a streamed node is
    /// known only when the node ends, so the call is watched on the context node (the anchor) and
    /// evaluated at the end of that node.
    /// </summary>
    public class AccumulatorAfterStreamer : StreamingAdjunct
    {
        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            Expression call = getExpression();
            return (watchManager, @out, context) =>
                new Trigger(AnchorPattern.getInstance(), new AfterNodeFeed(call, @out, context), context);
        }

        private sealed class AfterNodeFeed : ItemFeed
        {
            private readonly Stack<FleetingParentNode> open = new Stack<FleetingParentNode>();

            public AfterNodeFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context)
            {
            }

            private void evaluate(Item node)
            {
                XPathContext c = getContext().newMinorContext();
                c.setCurrentIterator(new ManualIterator(node));
                try
                {
                    processItems(getExpression().iterate(c), getNextOutputter());
                }
                catch (XPathException e)
                {
                    dynamicError(e);
                }
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                open.Push(node);
                return null;
            }

            public override void endSelectedParentNode(Location locationId)
            {
                evaluate(open.Pop());
            }

            public override void append(Item item)
            {
                evaluate(item);
            }
        }
    }
}
