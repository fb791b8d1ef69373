// Plain stand-in for the core engine's ConcatenatingIterator: only the members that src/ calls.
using System.Collections;
using System.Collections.Generic;
using Saxon.Ejava.util.function;

namespace Saxon.Hej.tree.jiter
{
    /// <summary>
    /// Delivers the values of a first enumerator, then those of a second one, which is asked for
    /// only when the first is used up.
    /// </summary>
    public class ConcatenatingIterator<T> : IEnumerator<T>
    {
        private IEnumerator<T> active;
        private Supplier<IEnumerator<T>> second;

        public ConcatenatingIterator(IEnumerator<T> first, Supplier<IEnumerator<T>> second)
        {
            active = first;
            this.second = second;
        }

        public bool MoveNext()
        {
            if (active.MoveNext())
            {
                return true;
            }
            if (second != null)
            {
                active = second();
                second = null;
                return active.MoveNext();
            }
            return false;
        }

        public T Current { get { return active.Current; } }
        object IEnumerator.Current { get { return Current; } }
        public void Reset() { throw new System.NotSupportedException("ConcatenatingIterator cannot be reset"); }
        public void Dispose() { }
    }
}
