using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.z;
using FleetingParentNode = Saxon.Eej.ee.stream.om.FleetingParentNode;

                 ///////////////////////////////////////////////////////////////////////
                         //  FilteringFeed: applies a filter expression                 //
                         // to the supplied feed, emitting only those items            //
                         // that match the filter                                      //
                        ///////////////////////////////////////////////////////////////////////

namespace Saxon.Eej.ee.stream.feed;

public class FilteringFeed : GroundedItemFeed {

    private WatchManager watchManager;
    private readonly Filter filter;
    private int position;
    private bool terminated;

    /**
        * Stack recording, for each selected parent node that is currently open, whether
        * that node matched the filter.
        */
    private readonly Stack<bool> matchStack = new Stack<bool>();

    private bool closed;

    /**
     * Create a filtering feed
     *
     * @param context The dynamic context.
     * @param filter  Filter to be applied. This can be expressed as a lambda expression
     *                that implements the Filter interface. The filter is called with two parameters,
     *                being the item to be tested, and the position of that item within its containing
     *                document or subtree (starting at 1).
     */
    public FilteringFeed(WatchManager watchManager, 
        ItemFeed nextFeed,
        XPathContext context,
        Filter filter) : base(nextFeed, context) {
        this.watchManager = watchManager;
        this.filter = filter;
    }

    public override void open(Terminator terminator) {
        getResultFeed().open(terminator);
        // Resetting position and terminated lets the same feed be reopened and start counting from
        // 1 again.
        position = 0;   // if used as a pullAppender, this ensures a clean start after use
        terminated = false;
    }

    public override Saxon.Hej.@event.Receiver startSelectedParentNode(FleetingParentNode node, Saxon.Hej.s9api.Location locationId) {
        if (!terminated) {
            // The position is incremented before the test, so the first selected node is tested at
            // position 1; it counts every tested node, matched or not.
            FilterResult match = filter.matches(node, ++position);
            // One entry is pushed for every node tested, so endSelectedParentNode can pop the
            // matching entry and forward the end event only for nodes whose start was forwarded.
            matchStack.Push(match == FilterResult.MATCHES);
            if (match == FilterResult.MATCHES) {
                return getResultFeed().startSelectedParentNode(node, locationId);
            } else if (match == FilterResult.DONE && getTerminator() != null) {
                terminated = true;
                // Without early exit the feed stops forwarding but leaves the output open, so
                // close() will still close it later.
                if (watchManager.allowsEarlyExit()) {
                    // Setting closed here stops close() from closing the next outputter a second
                    // time.
                    closed = true;
                    getNextOutputter().close();
                    getTerminator().terminate();
                }
            }
        }
        return null;
    }

    public override void endSelectedParentNode(Saxon.Hej.s9api.Location locationId) {
        // After termination the match stack is no longer kept in step with open nodes, so end
        // events are ignored rather than popped.
        if (terminated) {
            return;
        }
        if (matchStack.Pop()) {
            getResultFeed().endSelectedParentNode(locationId);
        }
    }

    /**
 * Generate one item in a sequence.
 *
 * @param item the item to be written to the sequence
 * @throws XPathException for example if the item is an instance of xs:untypedAtomic in an XML
 *                        1.0 environment (not allowed), or if the item is a function item (also not allowed)
 */
    public override void append(Item item) {
        // After a failure or termination, further items are dropped without being tested or
        // counted.
        if (terminated || hasFailed()) {
            return;
        }
        try {
            FilterResult match = filter.matches(item, ++position);
            if (match == FilterResult.MATCHES) {
                getNextOutputter().append(item);
            } else if (match == FilterResult.DONE && getTerminator() != null) {
                terminated = true;
                if (watchManager.allowsEarlyExit()) {
                    closed = true;
                    getNextOutputter().close();
                    getTerminator().terminate();
                }
            }
        } catch (XPathException e) {
            // Filter errors are reported through dynamicError rather than thrown, so later appends
            // are skipped once hasFailed() is true.
            dynamicError(e);
        }
    }

    public override void close() {
        // The output is skipped only when it was already closed by early exit; in every other case
        // it is closed here exactly once.
        if (closed && (terminated || hasFailed())) {
            return;
        }
        getNextOutputter().close();
    }

    /**
     * A Lambda class for the FItering Feed: a Filter that reports all supplied items as matching
     */

    public static FilterLambda TransparentFilter = new FilterLambda((item, position) => FilterResult.MATCHES);

    /**
 * A Lambda class for the FItering Feed: a Filter that immediately reports termination
 */

    public static FilterLambda OpaqueFilter = new FilterLambda((item, position) => FilterResult.DONE);


    /**
 * When a Filter returns FilterResult.MATCHES, the FilteringFeed passes the item to its
 * result feed and continues processing subsequent supplied items
 *
 * When a Filter returns FilterResult.SKIP, the FilteringFeed ignores the item and
 * continues processing subsequent supplied items
 *
 * When a Filter returns FilterResult.DONE, the FilteringFeed ignores the item and
 * terminates processing of subsequent supplied items (using the terminator supplied to
 * its open() method). However this applies only under streaming. In a pull environment, or under
 * xsl:evaluate, the feed does not terminate pull-processing or close the output feed.
 *
 * This gives the possibility for saving processing work, if the result of the filtering
 * operation only cares about a prefix of the input.
 */

    public enum FilterResult {
        SKIP,
        MATCHES,
        DONE
    }

    public interface Filter {
        FilterResult matches(Item item, int position);
    }

    /**
    * A Lambda class for the Filtering Feed: a Filter that uses a supplied Lambda to determine whether a
    * particular item matches the filter
    */

    public class FilterLambda : Filter {

        private readonly FilterDelegate @delegate;

        /**
         * Create
         * @param delegate the Lambda defining the filtering logic
         */
        public FilterLambda(FilterDelegate @delegate) {
            this.@delegate = @delegate;
        }

        public FilteringFeed.FilterResult matches(Item item, int position) {
            return @delegate(item, position);
        }
    }

    /**
    * The Filter.matches() method is supplied with an item to be tested, and the 1-based position of this item
    * within the containing document or subtree (if within a document), and returns SKIP, MATCH, or DONE
     */

    public delegate FilterResult FilterDelegate(Item item, int position);
}
