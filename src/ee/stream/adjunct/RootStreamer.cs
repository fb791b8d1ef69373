/*
 * Works out the posture and sweep of fn:root() and, at run time, replaces each streamed node with
 * its root. computeStreamability hands the posture of the context item, or of the argument, to
 * RootExpressionAdjunct.rootOf. RootFeed sends a started parent node through append, so parent
 * nodes and other items take the same path.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for fn:root(): the root of a streamed node is its document node, which is
    /// still open, so the result is climbing. Each node of the streamed argument is replaced by its
    /// root as it arrives.
    /// </summary>
    public class RootStreamer : StreamingAdjunct, FeedMaker
    {
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            SystemFunctionCall call = (SystemFunctionCall)getExpression();
            if (call.getArity() == 0)
            {
                // With no argument the root is that of the context item, and nothing is read, so
                // the sweep is motionless.
                return RootExpressionAdjunct.rootOf(contextInfo.getContextItemPosture(), Sweep.MOTIONLESS, reasons);
            }
            PostureAndSweep arg = Streamability.getStreamability(call.getArg(0), contextInfo, reasons);
            // A striding argument gives a climbing result with the argument's sweep, and a roaming
            // argument gives roaming and free-ranging.
            return RootExpressionAdjunct.rootOf(arg.getPosture(), arg.getSweep(), reasons);
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new RootFeed(@out, context);
        }

        private sealed class RootFeed : ItemFeed
        {
            public RootFeed(ItemFeed result, XPathContext context) : base(result, context)
            {
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                append(node);
                // No receiver is returned, since only the node's root is passed on and its content
                // is not.
                return null;
            }

            public override void append(Item item)
            {
                if (item is NodeInfo)
                {
                    getNextOutputter().append(((NodeInfo)item).getRoot());
                }
                else
                {
                    // Any item that is not a node, such as an atomic value, is reported as a type
                    // error.
                    dynamicError(new XPathException("The argument of root() must be a node", "XPTY0004"));
                }
            }
        }
    }
}
