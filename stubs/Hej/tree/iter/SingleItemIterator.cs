// Plain stand-in: the shared part of SingletonIterator, SingleAtomicIterator and SingleNodeIterator.
using Saxon.Hej.om;

namespace Saxon.Hej.tree.iter
{
    /// <summary>An iterator over exactly one item of type <typeparamref name="T"/>.</summary>
    public abstract class SingleItemIterator<T> : LookaheadIterator, ReversibleIterator, LastPositionFinder where T : class, Item
    {
        protected readonly T item;
        private bool gone = false;

        protected SingleItemIterator(T value)
        {
            item = value;
        }

        public T next()
        {
            if (gone)
            {
                return null;
            }
            gone = true;
            return item;
        }

        Item SequenceIterator.next() => next();

        public bool supportsGetLength() { return true; }
        public int getLength() { return 1; }
        public abstract SequenceIterator getReverseIterator();
        public void close() { }
    }
}
