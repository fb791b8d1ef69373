// Plain stand-in for the core engine's SingleAtomicIterator: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Hej.tree.iter
{
    /// <summary>An iterator over exactly one atomic value.</summary>
    public class SingleAtomicIterator : SingleItemIterator<AtomicValue>, AtomicIterator
    {
        private SingleAtomicIterator(AtomicValue value) : base(value)
        {
        }

        /// <summary>Makes an iterator over one value, or over nothing if the value is null.</summary>
        public static AtomicIterator makeIterator(AtomicValue item)
        {
            if (item == null)
            {
                return EmptyIterator.ofAtomic();
            }
            return new SingleAtomicIterator(item);
        }

        public override SequenceIterator getReverseIterator() { return new SingleAtomicIterator(item); }
    }
}
