using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// A streaming adjunct for the ItemChecker class. An ItemChecker is typically inserted as a wrapper around a supplied
    /// parameter for which the required type is item()*: it checks that the contents are actually items (which might contain
    /// maps and arrays), and if they are maps and arrays converts them to their representation as element nodes
    /// </summary>
    public class ItemCheckerAdjunct : TransmissionAdjunct, FeedMaker
	{
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            ItemChecker cexp = (ItemChecker) getExpression();
            PostureAndSweep pas = Streamability.getStreamability(cexp.getBaseExpression(), contextInfo, reasons);
            // The base result is only overridden when it was still streamable. A document-node()
            // required type makes it roaming, because checking it requires look-ahead, and a
            // reason is recorded when reasons is non-null.
            if (!(pas.getPosture() == Posture.ROAMING ||
                    pas.getSweep() == Sweep.FREE_RANGING)) {
                if (cexp.getRequiredType() is DocumentNodeTest) {
                    if (reasons != null) {
                        reasons.Add("The node-test " + cexp.getRequiredType() + " requires look-ahead");
                    }
                    return new PostureAndSweep(Posture.ROAMING, Sweep.FREE_RANGING);
                }
            }
            return pas;
        }

        /// <summary>
        /// Make the feed on which the underlying expression navigates, that is, the feed that
        /// receives a feed of events representing the items of the input, and performs a calculation
        /// on them to generate a sequence of items (or XML events in the case of a streamed document)
        /// to be sent to the next feed in the pipe-and-filter chain.
        /// </summary>
        /// @param watchManager The watch manager (controller), responsible for dispatching events
        /// to all the activations of the transformation
        /// @param out The feed to which output from the expression that appears as its argument is written.
        /// @param context This for now is used to represent what a streaming expression might normally achieve simply
        /// by retaining a copy of the XPathContext object for use within the evaluators it constructs.
        /// @return The ItemFeed on which the expression which is invoked using invokeExpression can
        /// navigate.
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new ItemCheckingFeed(getExpression(), @out, context);
        }
    }

}
