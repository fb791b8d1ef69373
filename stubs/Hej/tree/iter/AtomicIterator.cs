// Plain stand-in for the core engine's AtomicIterator interface: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Hej.tree.iter
{
    /// <summary>An iterator over atomic values.</summary>
    public interface AtomicIterator : SequenceIterator
    {
        new AtomicValue next();

        Item SequenceIterator.next() => next();
    }
}
