// Plain stand-in for the core engine's Item interface: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.type;

namespace Saxon.Hej.om
{
    /// <summary>A single item: a node, an atomic value or a function. An item is a sequence of length one.</summary>
    public interface Item : GroundedValue
    {
        Genre getGenre();

        AtomicSequence atomize();

        Item Sequence.head() => this;

        SequenceIterator Sequence.iterate() => new SingleItemIterator(this);

        Item GroundedValue.itemAt(int n) => n == 0 ? this : null;

        GroundedValue GroundedValue.subsequence(int start, int length)
        {
            if (start <= 0 && start + length > 0)
            {
                return this;
            }
            return SequenceTool.fromList(new List<Item>());
        }

        int GroundedValue.getLength() => 1;

        GroundedValue GroundedValue.reduce() => this;

        GroundedValue Sequence.materialize() => this;

        Sequence Sequence.makeRepeatable() => this;

        string GroundedValue.toShortString() => getStringValue();

        /// <summary>Iterator over exactly one item.</summary>
        private sealed class SingleItemIterator : SequenceIterator
        {
            private Item item;

            public SingleItemIterator(Item item)
            {
                this.item = item;
            }

            public Item next()
            {
                Item result = item;
                item = null;
                return result;
            }
        }
    }
}
