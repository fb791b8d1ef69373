/*
 * Tracks accumulator values while a document is streamed, and looks them up later for streamed
 * nodes. Registration gives each chosen accumulator its own AccumulatorWatch and hands them all to
 * the watch manager in one MultiAccumulatorWatch. A lookup reaches its watch through the
 * MultiAccumulatorWatch that the node's document root returns. Nodes that are not fleeting get
 * null here.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.stream
{
	public class AccumulatorRegistryEE : AccumulatorRegistry
    {

	    public static void registerSelectedAccumulators(WatchManager watchManager,
                                                    ISet<Accumulator> accumulators) 
    {
        // An empty set registers nothing, so the watch manager receives no MultiAccumulatorWatch
        // at all.
        if (accumulators.Count != 0) 
        {
            // Keys come from a set and hold no duplicates, so each accumulator is put into the map
            // once.
            IDictionary<Accumulator, AccumulatorWatch> multiMap = new Dictionary<Accumulator, AccumulatorWatch>();
            foreach (Accumulator a in accumulators) 
            {
                var watch = new AccumulatorWatch(a);
                // Every watch gets the caller's pipeline configuration and watch manager before it
                // is bundled.
                watch.setPipelineConfiguration(watchManager.getPipelineConfiguration());
                watch.setWatchManager(watchManager);
	                MapUtils.Put(multiMap, a, watch);
            }
            MultiAccumulatorWatch multiWatch = new MultiAccumulatorWatch(multiMap);
            watchManager.watchAccumulators(multiWatch);
        }
    }

	    public override Sequence getStreamingAccumulatorValue(
                // Saxon.Hej.trans.XPathException
                NodeInfo node, Accumulator accumulator, AccumulatorFn.Phase phase) 
    {
        if (node is FleetingNode) 
        {
            // A streamed node can only be asked for the values of accumulators declared
            // streamable; any other accumulator fails with XTDE3362.
            if (!accumulator.isDeclaredStreamable())
            {
                throw new XPathException("Cannot get accumulator value for a streamed node unless the accumulator is declared streamable",
                        "XTDE3362");
            }

            // The cast assumes the root of a fleeting node is a FleetingDocumentNode.
            MultiAccumulatorWatch multiWatch = ((FleetingDocumentNode) node.getRoot()).getMultiAccumulatorWatch();
            AccumulatorWatch watch = null;
            if (multiWatch != null) {
                IDictionary<Accumulator, AccumulatorWatch> map = multiWatch.getAccumulatorMap();
                watch = map == null ? null : MapUtils.Get(map, accumulator);
            }
            // The watch is null when there is no MultiAccumulatorWatch, no map, or no entry for
            // this accumulator; each of these cases raises XTDE3362.
            if (watch == null) {
                throw new XPathException("The accumulator " + accumulator.getAccumulatorName().getDisplayName()
                                                                + " is not in use for the current streamed document (check @use-accumulators)",
                                         "XTDE3362");
            }
            // BEFORE reads the pre-descent value and every other phase reads the post-descent
            // value. Asking for a phase whose value is still being computed for this watch is a
            // self-reference and raises XTDE3400.
            if (phase == AccumulatorFn.Phase.BEFORE)
            {
                if (watch.isBeingComputed(AccumulatorFn.Phase.BEFORE))
                {
                    throw new XPathException("Evaluation of accumulator " + accumulator.getAccumulatorName().getDisplayName() + " requires access to its own value", "XTDE3400");
                }
                else
                {
                    return watch.getPreDescentValue((FleetingNode)node);
                }
            }
            else
            {
                if (watch.isBeingComputed(AccumulatorFn.Phase.AFTER))
                {
                    throw new XPathException("Evaluation of accumulator " + accumulator.getAccumulatorName().getDisplayName() + " requires access to its own value", "XTDE3400");
                }
                else
                {
                    return watch.getPostDescentValue((FleetingNode)node);
                }
            }
        } 
        else 
        {
            // for a streamed tree, the accumulator values are stored on the nodes
            return null;
        }
    }
 
    }
}
