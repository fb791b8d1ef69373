// Plain stand-in for the core engine's MonoIterator: only the members that src/ calls.
using System.Collections;
using System.Collections.Generic;

namespace Saxon.Hej.tree.jiter
{
    /// <summary>An enumerator over exactly one value.</summary>
    public class MonoIterator<T> : IEnumerator<T>
    {
        private readonly T thing;
        private int state = 0;   // 0 = before, 1 = on the value, 2 = after

        public MonoIterator(T thing)
        {
            this.thing = thing;
        }

        public bool MoveNext()
        {
            if (state < 2)
            {
                state++;
            }
            return state == 1;
        }

        public T Current { get { return state == 1 ? thing : default(T); } }
        object IEnumerator.Current { get { return Current; } }
        public void Reset() { state = 0; }
        public void Dispose() { }
    }
}
