// Plain stand-in for the core engine's IntHashSet: a mutable set of ints on a .NET HashSet.
using System.Collections.Generic;

namespace Saxon.Hej.z
{
    public class IntHashSet : CollectionIntSet
    {
        public IntHashSet() : base(new HashSet<int>())
        {
        }

        public IntHashSet(int capacity) : base(new HashSet<int>(capacity))
        {
        }

        public override IntSet copy()
        {
            IntHashSet result = new IntHashSet(set.Count);
            result.set.UnionWith(set);
            return result;
        }
    }
}
