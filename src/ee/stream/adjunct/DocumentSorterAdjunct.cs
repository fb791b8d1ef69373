using System;
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.util;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.stream.adjunct;

/// <summary>
/// Streaming adjunct for DocumentSorter. Its streamed results are delivered in document order, or
/// the expression is declared roaming when that cannot be done by streaming.
/// </summary>
public class DocumentSorterAdjunct : TransmissionAdjunct, FeedMaker {


    /*@NotNull*/
    public override PostureAndSweep computeStreamability(
        ContextItemStaticInfoEE contextInfo, IList<String>? reasons) {
        var ds = (DocumentSorter)getExpression();
        Expression baseExp = ds.getBaseExpression();
        PostureAndSweep pas = Streamability.getStreamability(baseExp, contextInfo, reasons);
        // A consuming, crawling base expression can still stream if it works as a motionless
        // pattern matched against the stream. That pattern then replaces sorting.
        if (pas.getSweep() == Sweep.CONSUMING && pas.getPosture() == Posture.CRAWLING) {
            Pattern pattern = toStreamingPattern(getConfiguration());
            if (pattern == null) {
                reasons?.Add(needsSorting());
                reasons?.Add(
                    "The expression " + baseExp + " cannot be used as a scanning expression, because it is not valid as a pattern");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            if (pattern.isMotionless()) {
                // getWatchMaker reads this property. Without it, no watch is built for the base
                // expression.
                baseExp.setExtraProperty("scanningPattern", pattern);
                return pas;
            }
            reasons?.Add(needsSorting());
            reasons?.Add(
                "The expression " + ds.getBaseExpression() +
                " cannot be used as a scanning expression, because as a pattern, it is not motionless");
            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
        }
        // These results are accepted with the base expression's own posture and sweep.
        if (pas.getSweep() == Sweep.MOTIONLESS ||
            pas.getPosture() == Posture.GROUNDED ||
            pas.getPosture() == Posture.CLIMBING ||
            pas.getPosture() == Posture.STRIDING ||
            pas.getPosture() == Posture.CRAWLING) {
            return pas;
        }
        // else roaming...
        if (reasons != null) {
            reasons.Add(
                "Expression " + ds.getBaseExpression().toShortString() +
                " requires sorting nodes into document order");
        }
        // Any other posture would need a general sort, which is not possible while streaming.
        return PostureAndSweep.ROAMING_AND_FREE_RANGING;
    }

    private String needsSorting() {
        var ds = (DocumentSorter)getExpression();
        return
            "Expression " + ds.getBaseExpression().toShortString() +
            " requires sorting nodes into document order";
    }

    public override Pattern? toStreamingPattern(Configuration config) {
        var sorter = (DocumentSorter)getExpression();
        return Streamability.toStreamingPattern(sorter.getBaseExpression(), config);

    }

    /*@Nullable*/

    public override WatchMaker? getWatchMaker(bool forGrouping) {
        var ds = (DocumentSorter)getExpression();
        Expression baseExp = ds.getBaseExpression();
        var scanner = (Pattern)baseExp.getExtraProperty("scanningPattern");
        // The pattern is present only when computeStreamability stored it. Otherwise there is no
        // watch maker.
        if (scanner != null) {
            var sa = StreamingAdjunct.makeStreamingAdjunct(getConfiguration(), baseExp);
            return sa.getWatchMaker(false);
        } else {
            return null;
        }
    }

    public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context) {
        Posture posture = Streamability.getPosture(((DocumentSorter)getExpression()).getBaseExpression());
        // A striding base can mix streamed nodes with other items, so MixedPostureSorter is used.
        // Every other posture goes through ancestor rearrangement.
        if (posture == Posture.STRIDING) {
            return new MixedPostureSorter(output, context);
        } else {
            return new AncestorArrangingFeed(output, context);
        }
    }

    public override FeedMaker? getFeedMaker(int arg) {
        return arg == 0 ? this : base.getFeedMaker(arg);
    }


    /**
     * Outputter used when the input is a sequence which contains streamed nodes together with other items.
     * Nodes in the input are delivered in no particular order, and items other than nodes are delivered
     * in order. The items must be output in document order. We handle this by accumulating the nodes in
     * document order of their roots. Within each tree, the nodes are guaranteed to arrive in sorted document
     * order. So we simply have to accumulate them in order of the roots of their trees.
     */
    private class MixedPostureSorter : ItemFeed {

        /// <summary>
        /// Items that are not streamed nodes are held here until close, then sorted.
        /// </summary>
        public IList<Item> groundedItems = new List<Item>();

        public MixedPostureSorter(ItemFeed output, XPathContext context) : base(output, context) {
        }

        /*@Nullable*/
        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
            // no need to sort this tree
            return getResultFeed().startSelectedParentNode(node, locationId);
        }

        public override void append(Item item) {
            if (item is FleetingNode) {
                // Streamed nodes already arrive in document order within their tree, so they pass
                // straight through.
                getNextOutputter().append(item);
            } else {
                groundedItems.Add(item);
            }
        }

        public override void endSelectedParentNode(Location locationId) {
            getResultFeed().endSelectedParentNode(locationId);
        }

        public override void close() {
            // The buffered items are sorted into global document order and emitted only after all
            // streamed output.
            var docOrder =
                new DocumentOrderIterator(new ListIterator.Of<Item>(groundedItems), GlobalOrderComparer.getInstance());
            Outputter dest = getNextOutputter();
            SequenceTool.supply(docOrder, item => dest.append(item));
            base.close();
        }
    }

    /*
    * ItemFeed that makes sure that ancestors appear in the output before their descendants.
    * This is a fairly horrific requirement on a streaming transformation, because it undermines
    * all the effort to build constructed elements in the order required by the output, and instead
    * requires some arbitrary rearrangement. However, the requirement is present in the XSLT spec,
    * relating to xsl:copy and xsl:copy-of.
    */
    private class AncestorArrangingFeed : ItemFeed {
        /// <summary>
        /// This map records the node last emitted at each depth. It stops a node from being emitted
        /// twice when it reappears in a later chain.
        /// </summary>
        public IntHashMap<NodeInfo> mostRecentAtDepth = new ();
        public Stack<NodeInfo> stack = new ();

        public AncestorArrangingFeed(ItemFeed output, XPathContext context) : base(output, context) {
        }

        public override void append(Item item) {
            // we know the items are nodes
            var node = (NodeInfo)item;
            // An ancestor, or the node itself, is pushed on top. Popping later emits it before the
            // descendants pushed earlier.
            if (stack.Count != 0 && Navigator.isAncestorOrSelf(node, stack.Peek())) {
                stack.Push(node);
                return;
            }

            flush();
            // The earlier chain is flushed, and the new node starts a fresh chain.
            stack = new Stack<NodeInfo>();
            stack.Push(node);
        }

        public override void close() {
            flush();
            base.close();
        }

        private void flush() {
            Outputter PIPE = getNextOutputter();
            while (stack.Count != 0) {
                NodeInfo p = stack.Pop();
                int depth = depthOfNode(p);
                NodeInfo mostRecent = mostRecentAtDepth.get(depth);
                // This compares node identity, not object references. Example: pushing c, then b, then a (each an
                // ancestor of the one before) pops a, b, c, so ancestors come first. A node equal
                // to the one last emitted at its depth is skipped.
                if (mostRecent == null || !mostRecent.Equals(p)) {
                    PIPE.append(p);
                    mostRecentAtDepth.put(depth, p);
                }
            }
        }

        private int depthOfNode(NodeInfo n) {
            int d = 0;
            // Depth counts ancestors. A parentless root has depth 0 and its child has depth 1.
            while ((n = n.getParent()) != null) {
                d++;
            }

            return d;
        }
    }
}
