// Plain stand-in for the runtime's java.util.IdentityHashMap: only the members that src/ calls.
using System.Collections.Generic;

namespace Saxon.Ejava.util
{
    /// <summary>
    /// A dictionary whose keys are compared by object identity, not by Equals.
    /// </summary>
    public class IdentityHashMap<K, V> : Dictionary<K, V> where K : class
    {
        public IdentityHashMap() : base(ReferenceEqualityComparer.Instance)
        {
        }

        public IdentityHashMap(int capacity) : base(capacity, ReferenceEqualityComparer.Instance)
        {
        }
    }
}
