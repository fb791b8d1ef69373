using System;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;
using Boolean = System.Boolean;
using XPathException = Saxon.Hej.trans.XPathException;

namespace Saxon.Eej.ee.stream.adjunct;

/**
 * A streaming adjunct for the fn:deep-equal() function. Note that at present this expression is always
 * evaluated using the grounded evaluation on one of its arguments, as this is the only way of avoiding
 * unbounded buffering.
 */

public class DeepEqualStreamer: StreamingAdjunct, FeedMaker {

    /// <summary>
    /// Minus one means the consuming argument is not yet known. It is recomputed before both the
    /// watch maker and the feed are built.
    /// </summary>
    private int consumingArg = -1; // 0 = first argument, 1 = second

    public override WatchMaker getWatchMaker(bool forGrouping) {
            consumingArg = StreamingAdjunct.findConsumingArg(getExpression(), consumingArg);
            return base.getWatchMaker(forGrouping);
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

    public ItemFeed makeItemFeed(
        WatchManager watchManager, ItemFeed output, XPathContext context) {
        consumingArg = StreamingAdjunct.findConsumingArg(getExpression(), consumingArg);
        // An index of 2 or more is neither of the two compared sequences, so the default feed
        // maker handles that operand.
        if (consumingArg >= 2) {
            return getDefaultFeedMaker(consumingArg).makeItemFeed(watchManager, output, context);
        }
        var sfc = (SystemFunctionCall)getExpression();
        Posture postureOfArg = Streamability.getPosture(sfc.getArg(consumingArg));
        if (postureOfArg == Posture.GROUNDED || postureOfArg == Posture.CLIMBING) {
            // that is not what this function is optimized for, but it's what it's got!
            return new GroundedDeepEqualFeed(watchManager, sfc, output, context, consumingArg);
        } else {
            // It's free-ranging
            ItemFeed b = new GroundedDeepEqualFeed(watchManager, sfc, output, context, consumingArg);
            // we copy any nodes we are given, since there are streamability rules against
            // examining the identity of free-ranging nodes
            return new CopyOfFeed(watchManager, b, context);
        }
    }

    /**
     * ItemFeed for fn:deep-equal when evaluated using "grounded" evaluation (where one
     * argument is evaluated using ordinary pull iteration)
     */
    private class GroundedDeepEqualFeed : ItemFeed {
        internal WatchManager watchManager;
        internal SequenceIterator other;
        internal AtomicComparer comparer;
        internal bool done;
        internal int consumingArg;
        internal bool closed;

        public GroundedDeepEqualFeed(WatchManager watchManager, SystemFunctionCall exp, ItemFeed result, XPathContext context, int consumingArg)
            : base(exp, result, context) {
            this.watchManager = watchManager;
            // The other compared sequence is argument 1 - consumingArg (0 pairs with 1). It is
            // pulled one item at a time, in step with the streamed items.
            other = exp.getArg(1 - consumingArg).iterate(context);
            this.consumingArg = consumingArg;
            var sfc = (SystemFunctionCall)getExpression();
            DeepEqual fn;
            if (sfc.isCallOn(typeof(CollatingFunctionFree))) {
                var fn2 = (CollatingFunctionFree)sfc.getTargetFunction();
                String collation = sfc.getArg(2).evaluateAsString(context).ToString();
                try {
                    fn = (DeepEqual)fn2.bindCollation(collation);
                } catch (XPathException e) {
                    dynamicError(e);
                    // Setting done stops any comparison, and stops close from appending a result.
                    // The error has already been reported.
                    done = true;
                    return;
                }
            } else {
                fn = (DeepEqual)sfc.getTargetFunction();
            }
            comparer = fn.getAtomicComparer(getContext());
        }

        public override void append(Item item) {
            if (!done) {
                // Items are compared by position. A null here means the other sequence is shorter,
                // which counts as a mismatch.
                Item item0 = other.next();
                if (item0 == null || !DeepEqual.deepEqual(SingletonIterator.makeIterator(item),
                                                  SingletonIterator.makeIterator(item0), comparer, getContext(), 0)) {
                    // FALSE is emitted at most once. done stops further pulls from the other
                    // sequence.
                    getNextOutputter().append(BooleanValue.FALSE);
                    done = true;
                    if (watchManager.allowsEarlyExit()) {
                        // Recording the close here stops close() from closing the output a second
                        // time.
                        closed = true;
                        getNextOutputter().close();
                        // terminate early
                        getTerminator().terminate();
                    }
                }
            }
        }

        public override void close() {
            if (!done) {
                // At the end, the sequences are equal only if the other one is also exhausted. One
                // extra item there makes the result FALSE.
                bool accept = other.next() != null;
                getNextOutputter().append(BooleanValue.get(!accept));
            }
            if (!closed) {
                getNextOutputter().close();
            }
        }

    }
}
