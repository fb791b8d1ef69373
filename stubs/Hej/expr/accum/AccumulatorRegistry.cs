// Plain stand-in for the core engine's AccumulatorRegistry class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.expr.accum
{
    /// <summary>Stand-in for the accumulators declared in a package, found by name.</summary>
    public class AccumulatorRegistry
    {
        private readonly Dictionary<StructuredQName, Accumulator> accumulatorsByName = new Dictionary<StructuredQName, Accumulator>();

        public void addAccumulator(Accumulator acc)
        {
            if (acc.getAccumulatorName() != null)
            {
                accumulatorsByName[acc.getAccumulatorName()] = acc;
            }
        }

        public IEnumerable<Accumulator> getAllAccumulators()
        {
            return accumulatorsByName.Values;
        }

        /// <summary>The value of an accumulator for a node of a streamed document; null when the node
        /// is not streamed (only the streaming subclass answers).</summary>
        public virtual Sequence getStreamingAccumulatorValue(NodeInfo node, Accumulator accumulator, AccumulatorFn.Phase phase)
        {
            return null;
        }
    }
}
