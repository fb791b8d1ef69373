/*
 * Checks each item, and each selected streamed node when it starts, against the ItemChecker's
 * required type, passing matches on unchanged. The first mismatch is reported as XPTY0004 and
 * marks the feed failed, after which every later item and node is dropped.
 */
using Saxon.Eej.ee.stream.om;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// Passes the items (and streamed nodes) of an item-type check straight on, reporting an error for
    /// the first one that is not of the required type.
    /// </summary>
    public class ItemCheckingFeed : ItemFeed
    {
        public ItemCheckingFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context)
        {
        }

        private bool check(Item item)
        {
            if (hasFailed())
            {
                return false;
            }
            // The required type and type hierarchy are looked up again on each call rather than
            // kept in fields.
            ItemType required = ((ItemChecker)getExpression()).getRequiredType();
            TypeHierarchy th = getContext().getConfiguration().getTypeHierarchy();
            if (!required.matches(item, th))
            {
                dynamicError(new XPathException("Required item type of " + getExpression().toShortString()
                                                + " is " + required + "; supplied value has another type", "XPTY0004"));
                return false;
            }
            return true;
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            // On a mismatch the result feed is never told the node started, and because the feed
            // is now failed, endSelectedParentNode skips the matching end.
            return check(node) ? getResultFeed().startSelectedParentNode(node, locationId) : null;
        }

        public override void endSelectedParentNode(Location locationId)
        {
            if (!hasFailed())
            {
                getResultFeed().endSelectedParentNode(locationId);
            }
        }

        public override void append(Item item)
        {
            if (check(item))
            {
                getNextOutputter().append(item);
            }
        }
    }
}
