// Plain stand-in for the core engine's ItemMappingIterator class: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an iterator that applies an item mapping function to each item of a base
    /// iterator, dropping the items it maps to null.</summary>
    public class ItemMappingIterator : SequenceIterator
    {
        private readonly SequenceIterator @base;
        private readonly ItemMappingFunction action;

        public ItemMappingIterator(SequenceIterator @base, ItemMappingFunction action)
        {
            this.@base = @base;
            this.action = action;
        }

        public Item next()
        {
            while (true)
            {
                Item nextSource = @base.next();
                if (nextSource == null)
                {
                    return null;
                }
                Item curr = action.mapItem(nextSource);
                if (curr != null)
                {
                    return curr;
                }
            }
        }

        public void close()
        {
            @base.close();
        }
    }
}
