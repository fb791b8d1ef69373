// Plain stand-in for the core engine's AtomicSequence interface: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Hej.om
{
    /// <summary>A sequence of atomic values, as produced by atomizing a node or value.</summary>
    public interface AtomicSequence : GroundedValue, IEnumerable<AtomicValue>
    {
    }
}
