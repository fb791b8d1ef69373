/*
 * Streams the xml-to-json function. When the first argument can be made into a streaming pattern,
 * a trigger runs a ToJsonAction on each matching node; makeItemFeed supplies the same action to be
 * fed directly. The action reads the indent option once in open and builds a JsonReceiver over the
 * next outputter's string receiver for the first selected node. A second node is reported as error
 * XPTY0004, and close shuts the receiver before the base close.
 */
using System.Collections.Generic;
using Saxon.Impl.Helpers;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.ma.json;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.entity;
using Saxon.Eej.ee.stream.watch;
using AssertionError = Saxon.Ejava.lang.AssertionError;

namespace Saxon.Eej.ee.stream.adjunct {
    public class XmlToJsonFnStreamer : StreamingAdjunct, FeedMaker {
        public override WatchMaker getWatchMaker(bool forGrouping) {
            // A cardinality check wrapped around the argument is stripped so that the path
            // underneath can be turned into a streaming pattern.
            Expression arg = ((SystemFunctionCall) getExpression()).getArg(0);
            if (arg is CardinalityChecker) {
                arg = ((CardinalityChecker) arg).getBaseExpression();
            }

            Pattern selection = StreamingPatternMaker.makeStreamingPattern(
                arg,
                getConfiguration(),
                null);
            if (selection != null) {
                
                // Each call of the returned lambda builds a fresh ToJsonAction, so foundOneNode
                // and the receiver are separate for each trigger.
                return ( watchManager,  @out,  context) => {
                    ToJsonAction action = new ToJsonAction(getExpression(), @out, context);
                    return new Trigger(selection, action, context);
                };
            }

            return null;
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new ToJsonAction(getExpression(), @out, context);
        }

        private class ToJsonAction : ItemFeed {
            private JsonReceiver receiver;
            private bool indenting;
            private bool foundOneNode = false;

            public ToJsonAction(Expression functionCall, ItemFeed @out, XPathContext context) : base(functionCall, @out, context) {
            }

            public override void open(Terminator terminator) {
                base.open(terminator);
                SystemFunctionCall call = (SystemFunctionCall) getExpression();
                XMLToJsonFn func = (XMLToJsonFn) call.getTargetFunction(getContext());
                // With only one argument, no options map is read and indenting stays false.
                if (call.getArity() > 1) {
                    MapItem map = (MapItem) call.getArg(1).evaluateItem(getContext());
                    IDictionary<string, Sequence> options = func.getDetails().optionDetails.processSuppliedOptions(map, getContext());
                    indenting = ((BooleanValue)options.Get("indent").head()).getBooleanValue();
                }
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {

                // Only one node may be converted, so a second selected node raises XPTY0004 and
                // null is returned instead of a receiver.
                if (foundOneNode) {
                    XPathException err = new XPathException("Supplied argument to xml-to-json contains more than one node", "XPTY0004");
                    dynamicError(err);
                    return null;
                }

                foundOneNode = true;


                receiver = new JsonReceiver(getPipelineConfiguration(), getContext(), getNextOutputter().getStringReceiver(false, locationId));

                receiver.setIndenting(indenting);
                // The receiver is opened before it is returned, so the node's events flow straight
                // into JSON output.
                receiver.open();

                return receiver;
            }

            /// <summary>
            /// Only parent nodes are handled here, so any call to append fails with an
            /// AssertionError.
            /// </summary>
            public override void append(Item item) {
                throw new AssertionError();
            }

            public override void endSelectedParentNode(Location locationId) {}

            public override void close() {
                // The receiver is still null if no node was ever selected, so in that case there
                // is nothing to close.
                if (receiver != null) {
                    receiver.close();
                }
                base.close();
            }


        }
    }
}
