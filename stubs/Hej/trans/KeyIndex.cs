// Plain stand-in for the core engine's KeyIndex: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.expr.sort;

namespace Saxon.Hej.trans
{
    /// <summary>The index of one key over one document: key values to the nodes having them.</summary>
    public class KeyIndex
    {
        private readonly IDictionary<AtomicMatchKey, object> index;

        public IDictionary<AtomicMatchKey, object> getUnderlyingMap()
        {
            return index;
        }
    }
}
