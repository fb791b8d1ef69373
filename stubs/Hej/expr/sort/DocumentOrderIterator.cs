// Plain stand-in for the core engine's DocumentOrderIterator class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for an iterator that delivers the nodes of a base iterator in document order, without duplicates.</summary>
    public class DocumentOrderIterator : SequenceIterator
    {
        private readonly List<Item> sorted = new List<Item>();
        private int position;

        public DocumentOrderIterator(SequenceIterator @base, IComparer<Item> comparer)
        {
            Item item;
            while ((item = @base.next()) != null)
            {
                sorted.Add(item);
            }
            sorted.Sort(comparer);
            for (int i = sorted.Count - 1; i > 0; i--)
            {
                if (comparer.Compare(sorted[i], sorted[i - 1]) == 0)
                {
                    sorted.RemoveAt(i);
                }
            }
        }

        public Item next()
        {
            return position < sorted.Count ? sorted[position++] : null;
        }

        public void close()
        {
        }
    }
}
