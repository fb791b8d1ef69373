using Saxon.Eej.ee.stream.om;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// Evaluates a motionless expression: for each node (or item) it is given, the expression is
    /// evaluated with that node as the context item, without reading anything beyond the node's start,
    /// and the result is sent on.
    /// </summary>
    public class MotionlessFeed : ItemFeed
    {
        public MotionlessFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context)
        {
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            evaluate(node);
            return null;
        }

        public override void append(Item item)
        {
            evaluate(item);
        }

        private void evaluate(Item item)
        {
            if (hasFailed())
            {
                return;
            }
            XPathContext c = getContext().newMinorContext();
            c.setCurrentIterator(new ManualIterator(item));
            try
            {
                processItems(getExpression().iterate(c), getNextOutputter());
            }
            catch (Saxon.Hej.trans.XPathException e)
            {
                dynamicError(e);
            }
        }
    }
}
