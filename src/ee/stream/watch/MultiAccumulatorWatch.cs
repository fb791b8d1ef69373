/*
 * Fans each watch notification out to the accumulator watches held in a map keyed by accumulator,
 * so one registered watch drives all accumulators of a streamed document. Opening, node starts and
 * ends, items and closing are each forwarded to every accumulator watch in the map's enumeration
 * order. A node start always yields null, whatever the accumulator watches return.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej.@event;
using Saxon.Hej.expr.accum;
using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// One watch standing for all the streamable accumulators in use for a streamed document: every
    /// node is passed on to the watch of each accumulator.
    /// </summary>
    public class MultiAccumulatorWatch : PatternWatch
    {
        /// <summary>
        /// Held as given rather than copied, so the caller and this watch see the same entries.
        /// </summary>
        private readonly IDictionary<Accumulator, AccumulatorWatch> accumulatorMap;

        public MultiAccumulatorWatch(IDictionary<Accumulator, AccumulatorWatch> accumulatorMap)
        {
            this.accumulatorMap = accumulatorMap;
        }

        public IDictionary<Accumulator, AccumulatorWatch> getAccumulatorMap()
        {
            return accumulatorMap;
        }

        /// <summary>Gives every accumulator watch the watch manager's stack of open nodes.</summary>
        public void setNodeStack(Stack<FleetingNode> stack)
        {
            // Every accumulator watch gets the same stack object, so all of them see one shared
            // record of open nodes.
            foreach (AccumulatorWatch w in accumulatorMap.Values)
            {
                w.setNodeStack(stack);
            }
        }

        public override void open(Terminator terminator)
        {
            foreach (AccumulatorWatch w in accumulatorMap.Values)
            {
                // All accumulator watches share the one terminator, so a termination seen by one
                // is seen by each.
                w.open(terminator);
            }
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            foreach (AccumulatorWatch w in accumulatorMap.Values)
            {
                // Any receiver returned here is ignored.
                w.startSelectedParentNode(node, locationId);
            }
            return null;
        }

        public override void endSelectedParentNode(Location locationId)
        {
            foreach (AccumulatorWatch w in accumulatorMap.Values)
            {
                w.endSelectedParentNode(locationId);
            }
        }

        public override void processItem(Item item)
        {
            foreach (AccumulatorWatch w in accumulatorMap.Values)
            {
                w.processItem(item);
            }
        }

        public override void close()
        {
            foreach (AccumulatorWatch w in accumulatorMap.Values)
            {
                w.close();
            }
        }
    }
}
