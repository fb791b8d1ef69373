using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.s9api;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// A feed placed in front of a feed that has been opened already: opening it does not open that
    /// feed again. Everything else, closing included, is passed on.
    /// </summary>
    public class NoOpenFeed : ItemFeed
    {
        public NoOpenFeed(ItemFeed result, XPathContext context) : base(result, context)
        {
        }

        public override void open(Terminator terminator)
        {
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            return getResultFeed().startSelectedParentNode(node, locationId);
        }

        public override void endSelectedParentNode(Location locationId)
        {
            getResultFeed().endSelectedParentNode(locationId);
        }
    }
}
