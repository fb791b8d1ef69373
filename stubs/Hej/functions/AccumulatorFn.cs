// Plain stand-in for the core engine's accumulator-before / accumulator-after functions: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>Base of the accumulator-before and accumulator-after functions.</summary>
    public abstract class AccumulatorFn : SystemFunction
    {
        /// <summary>Which accumulator value is wanted: the one before or after the node's descendants.</summary>
        public enum Phase
        {
            AFTER,
            BEFORE,
            UNSPECIFIED
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException(GetType().Name + ": needs the full engine, which this stand-in does not contain");
        }

        public class AccumulatorAfter : AccumulatorFn
        {
        }
    }
}
