// Plain stand-in for the core engine's GroundedIterator interface: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.tree.iter
{
    /// <summary>An iterator over a sequence that is already held in memory.</summary>
    public interface GroundedIterator : SequenceIterator
    {
    }
}
