// Plain stand-in for the core engine's fn:distinct-values function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>fn:distinct-values.</summary>
    public class DistinctValues : CollatingFunctionFree
    {
        /// <summary>The match key that all NaN values share, so that NaN is distinct from every other value but equal to itself.</summary>
        public static readonly AtomicMatchKey NaN_MATCH_KEY = new NaNMatchKey();

        /// <summary>A match key object of its own: equal only to itself.</summary>
        private sealed class NaNMatchKey : AtomicMatchKey
        {
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:distinct-values(): needs the full engine, which this stand-in does not contain");
        }
    }
}
