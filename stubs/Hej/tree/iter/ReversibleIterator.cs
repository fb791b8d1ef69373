// Plain stand-in for the core engine's ReversibleIterator interface: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.tree.iter
{
    /// <summary>An iterator that can deliver the same items in reverse order.</summary>
    public interface ReversibleIterator : SequenceIterator
    {
    }
}
