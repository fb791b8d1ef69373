// Plain stand-in for the core engine's IndexedStack: only the members that src/ calls.
using System.Collections;
using System.Collections.Generic;

namespace Saxon.Hej.tree.util
{
    /// <summary>A stack (enumerated bottom to top) whose entries can also be read and replaced by their depth (0 = bottom).</summary>
    public class IndexedStack<T> : IEnumerable<T>
    {
        private readonly List<T> list = new List<T>();

        public void push(T item) { list.Add(item); }

        public T pop()
        {
            T top = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            return top;
        }

        public T peek() { return list[list.Count - 1]; }
        public T get(int i) { return list[i]; }
        public void set(int i, T value) { list[i] = value; }
        public int size() { return list.Count; }
        public bool isEmpty() { return list.Count == 0; }

        /// <summary>Enumerates the entries from the bottom of the stack to the top.</summary>
        public IEnumerator<T> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
