using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct;

/**
 * A streaming adjunct for the fn:exists() function
 */

public class ExistsStreamer: InspectionAdjunct, FeedMaker {

    /**
     * Make an ItemFeed to which watches can deliver data, of a posture suitable
     * for the expression in question (the posture is a property of the declared
     * streamability of the expression).
     *
     * @param watchManager the Watch Manager that provides information about watches
     *                     that have been registered.
     * @return an ItemFeed that accepts such data as described above.
     */

    public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context) {
        return new ExistsExistenceFeed(getExpression(), output, context, watchManager);
    }

    /**
     * ItemFeed for the exists() function
     */
    private class ExistsExistenceFeed : ExistenceFeed {
        internal bool found;
        internal bool closed;
        internal WatchManager watchManager;

        protected internal ExistsExistenceFeed(Expression exp,
                                               ItemFeed result,
                                               XPathContext context,
                                               WatchManager watchManager) : base(exp, result, context) {
            this.watchManager = watchManager;
        }

        /// <summary>
        /// Called for each item found. TRUE is appended for the first one only, and found
        /// suppresses any repeats.
        /// </summary>
        public override void action() {
            if (!found) {
                getNextOutputter().append(BooleanValue.TRUE);
                found = true;
                // Without early exit, the stream keeps being read, but nothing more is output.
                if (watchManager.allowsEarlyExit()) {
                    // close the output BEFORE throwing out the result
                    closed = true;
                    getNextOutputter().close();
                    // call the terminator (it might recover the output)
                    getTerminator().terminate();
                }
            }
        }

        public override void close() {
            // No item arrived, so the result is FALSE.
            if (!found) {
                getNextOutputter().append(BooleanValue.FALSE);
            }
            // If the output was already closed during early exit, it is not closed again.
            if (!closed) {
                getNextOutputter().close();
            }
        }
    }
}
