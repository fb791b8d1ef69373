/*
 * Iterates a list from its last item to its first without copying it, and reports the full length
 * and a forward iterator over the same list as its reverse.
 */
using System.Collections.Generic;
using Saxon.Ejava;
using Saxon.Ejava.io;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;

namespace Saxon.Impl.Helpers {
    public class ReverseListIterator<T> : LastPositionFinder, LookaheadIterator, SequenceIterator, Closeable, ReversibleIterator where T : Item {
        private readonly IList<T> list;

        /// <summary>
        /// The position of the next item
        /// </summary>
        private int position;

        public ReverseListIterator(IList<T> list) {
            this.list = list;

            // Starts at the last index; for an empty list this is -1, so hasNext is false at once.
            position = list.Count - 1;
        }

        public bool supportsHasNext() {
            return true;
        }

        public bool hasNext() {
            return position >= 0;
        }

        public Item? next() {
            // Post-decrement hands back the current item and moves one step toward the front; past
            // the front, null is returned.
            return position >= 0 ? list[position--] : null;
        }

        public bool supportsGetLength() {
            return true;
        }

        public int getLength() {
            // Always the full list size, however many items have already been read.
            return list.Count;
        }

        public void discharge() { }

        public void close() { }

        public SequenceIterator getReverseIterator() => new ListIterator.Of<T>(list);
    }
}
