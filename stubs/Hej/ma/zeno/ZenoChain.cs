// Plain stand-in for the core engine's ZenoChain: only the members that src/ uses.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Saxon.Hej.ma.zeno
{
    /// <summary>An immutable list; "adding" returns a new chain and leaves this one unchanged.</summary>
    public class ZenoChain<T> : IEnumerable<T>
    {
        private readonly ImmutableList<T> list;

        public ZenoChain() : this(ImmutableList<T>.Empty)
        {
        }

        private ZenoChain(ImmutableList<T> list)
        {
            this.list = list;
        }

        public ZenoChain<T> add(T item)
        {
            return new ZenoChain<T>(list.Add(item));
        }

        public ZenoChain<T> addAll(IEnumerable<T> items)
        {
            return new ZenoChain<T>(list.AddRange(items));
        }

        public int size() => list.Count;

        public T get(int index) => list[index];

        public IEnumerator<T> GetEnumerator() => list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
