/*
 * Streams a let expression through its action's inversion. A push action, prepended to that route,
 * makes a LetBindingFeed. When opened, the feed evaluates the let's value, stores it in the local
 * slot and then forwards the action's output. After an evaluation error has been reported, later
 * items and parent-node events are dropped.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using FleetingParentNode = Saxon.Eej.ee.stream.om.FleetingParentNode;
using Location = Saxon.Hej.s9api.Location;
using Receiver = Saxon.Hej.@event.Receiver;
using XPathException = Saxon.Hej.trans.XPathException;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class LetExpressionAdjunctB : TransmissionAdjunct
	{

        public override WatchMaker getWatchMaker(bool forGrouping) {
            Inversion invert = Inversion.invertExpression(((LetExpression) getExpression()).getAction(), forGrouping);
            Inversion route = invert.copy();
            Inversion.PushAction finish = new Inversion.PushAction();
            // The feed maker is wrapped so that each watch calls back into this adjunct's
            // makeItemFeed.
            finish.feedMaker = new FeedMakerDelegate((watchManager, @out, context) => makeItemFeed(watchManager, @out, context));
            finish.pushMethod = 16;
            finish.streamingChildSequence = 0;
            route.prepend(finish);
            return (watchManager, @out, context) => route.getWatch(watchManager, @out, context);
        }

        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new LetBindingFeed(this, getExpression(), @out, context);
        }

        private class LetBindingFeed : ItemFeed {
            private readonly LetExpressionAdjunctB outerInstance;

            private readonly XPathContext context;

            public LetBindingFeed(LetExpressionAdjunctB outerInstance, Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context)
            {
                this.outerInstance = outerInstance;
                this.context = getContext();
            }

            public override void open(Terminator terminator) {
                base.open(terminator);
                // Binding happens in open, before any streamed event reaches the action, so
                // references to the variable find it set. An error is reported through
                // dynamicError instead of being thrown.
                try {
                    // Set up the variable binding
                    Sequence value = ((LetExpression) getExpression()).eval(context);
                    context.setLocalVariable(((LetExpression) getExpression()).getLocalSlotNumber(), value);
                } catch (XPathException err) {
                    dynamicError(err);
                }
            }

			public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
				if (!hasFailed()) {
					// Passing the call on returns the downstream feed's receiver for the node's
					// content. After a failure, null means no receiver is handed back.
					return getResultFeed().startSelectedParentNode(node, locationId);
				} else {
					return null;
				}
			}

            public override void append(Item item) {

                if (!hasFailed()) {
                    getNextOutputter().append(item);
                }
            }

            public override void endSelectedParentNode(Location locationId) {
                if (!hasFailed()) {
                    getResultFeed().endSelectedParentNode(locationId);
                }
            }
        }
    }
}
