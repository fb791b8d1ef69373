// Plain stand-in for the core engine's SingletonIterator: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.tree.iter
{
    /// <summary>An iterator over a sequence of exactly one item.</summary>
    public class SingletonIterator : SingleItemIterator<Item>
    {
        public SingletonIterator(Item value) : base(value)
        {
        }

        /// <summary>Makes an iterator over one item, or over nothing if the item is null.</summary>
        public static SequenceIterator makeIterator(Item item)
        {
            if (item == null)
            {
                return EmptyIterator.getInstance();
            }
            return new SingletonIterator(item);
        }
        public override SequenceIterator getReverseIterator() { return new SingletonIterator(item); }
    }
}
