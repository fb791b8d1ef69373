// Plain stand-in for the core engine's ListIterator: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.tree.iter
{
    /// <summary>Iterators over the items of a list held in memory.</summary>
    public abstract class ListIterator
    {
        /// <summary>An iterator over a list of items.</summary>
        public class Of<T> : SequenceIterator, LookaheadIterator, ReversibleIterator, LastPositionFinder where T : Item
        {
            private readonly IList<T> list;
            private int index = 0;

            public Of(IList<T> list)
            {
                this.list = list;
            }

            public Item next()
            {
                if (index >= list.Count)
                {
                    index = list.Count + 1;
                    return null;
                }
                return list[index++];
            }

            public bool supportsGetLength() { return true; }
        public int getLength() { return list.Count; }

            public void close() { }
        }
    }
}
