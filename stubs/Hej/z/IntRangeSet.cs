// Plain stand-in for the core engine's IntRangeSet: a mutable set of ints, here held in a .NET SortedSet.
using System.Collections.Generic;

namespace Saxon.Hej.z
{
    public class IntRangeSet : CollectionIntSet
    {
        public IntRangeSet() : base(new SortedSet<int>())
        {
        }

        public override IntSet copy()
        {
            IntRangeSet result = new IntRangeSet();
            result.set.UnionWith(set);
            return result;
        }
    }
}
