// Plain stand-in for the core engine's LookaheadIterator interface: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.tree.iter
{
    /// <summary>An iterator that can tell whether another item follows.</summary>
    public interface LookaheadIterator : SequenceIterator
    {
    }
}
