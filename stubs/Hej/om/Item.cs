// Plain stand-in for the core engine's Item interface: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Hej.om
{
    /// <summary>A single item: a node, an atomic value or a function. An item is a sequence of length one.</summary>
    public interface Item : GroundedValue
    {
        Genre getGenre();

        AtomicSequence atomize();

        Item Sequence.head() => this;

        SequenceIterator Sequence.iterate() => new SingletonIterator(this);

        Item GroundedValue.itemAt(int n) => n == 0 ? this : null;

        GroundedValue GroundedValue.subsequence(int start, int length)
        {
            if (start <= 0 && start + length > 0)
            {
                return this;
            }
            return EmptySequence.getInstance();
        }

        int GroundedValue.getLength() => 1;

        GroundedValue GroundedValue.reduce() => this;

        GroundedValue Sequence.materialize() => this;

        Sequence Sequence.makeRepeatable() => this;

        string GroundedValue.toShortString() => getStringValue();
    }
}
