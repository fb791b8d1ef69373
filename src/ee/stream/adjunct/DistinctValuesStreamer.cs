using System;
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct;

/**
 * A streaming adjunct for the fn:distinct-values() function.
 */

public class DistinctValuesStreamer: StreamingAdjunct, FeedMaker {

    public override FeedMaker getFeedMaker(int arg) {
        // Only argument 0, the value sequence, streams through this feed. Any collation argument
        // goes to the default feed maker.
        return arg == 0 ? this : getDefaultFeedMaker(arg);
    }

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
        return new DistinctValuesFeed(getExpression(), output, context);
    }

    /**
     * The DistinctValuesFeed delivers distinct values in order of first occurrence. The UI for
     * this needs to maintain a hash table of distinctness keys to record values that have already
     * been seen.
     */

    private class DistinctValuesFeed: ItemFeed {

        /*@Nullable*/ private StringCollator collator;
        private HashSet<AtomicMatchKey>? lookup;
        private readonly int implicitTimezone;

        internal DistinctValuesFeed(Expression expr, ItemFeed result, XPathContext context)
            : base(expr, result, context) {
            // The implicit timezone is read once, so date/time values without a timezone get
            // consistent keys for the whole stream.
            implicitTimezone = context.getImplicitTimezone();
            var f = ((SystemFunctionCall)expr).getTargetFunction();
            if (f is DistinctValues) {
                // When the collator is not known here, it stays null and is resolved from the
                // collation argument in open().
                collator = ((DistinctValues)f).getStringCollator();
            }
        }

        public override void open(Terminator terminator) {
            // Each open starts with an empty set, so values seen in an earlier evaluation are not
            // carried over.
            lookup = new HashSet<AtomicMatchKey>(40);
            if (collator == null) {
                var sfc = (SystemFunctionCall)getExpression();
                // The collation name is always the last argument.
                String collationName = sfc.getArg(sfc.getArity() - 1).evaluateAsString(getContext()).ToString();
                collator = getContext().getConfiguration().getCollation(collationName);
                if (collator == null) {
                    dynamicError(new XPathException("Unknown collation " + collationName, "FOCH0002"));
                }
            }
            getResultFeed().open(terminator);
        }

        public override void append(Item item) {
            if (!hasFailed()) {
                var av = (AtomicValue)item;
                // All NaN values share one key, so NaN is treated as a duplicate of NaN even
                // though NaN is not equal to itself.
                AtomicMatchKey mk = av.isNaN() ? DistinctValues.NaN_MATCH_KEY : av.getXPathMatchKey(collator, implicitTimezone);
                // Add returns false for a key already present. Only the first occurrence is
                // output, which keeps the order of first appearance.
                if (lookup.Add(mk)) {
                    getNextOutputter().append(item);
                }
            }
        }
    }
}
