// Plain stand-in for the core engine's MonotonicIntSet: a set of ints added in ascending order.
using System;

namespace Saxon.Hej.z
{
    /// <summary>A set of ints to which values must be added in increasing order; held as a sorted list.</summary>
    public class MonotonicIntSet : SortedListIntSet
    {
        /// <summary>Adds a value not less than any present; returns false if it is already the last one.</summary>
        public override bool add(int value)
        {
            if (contents.Count > 0)
            {
                int last = contents[contents.Count - 1];
                if (value == last)
                {
                    return false;
                }
                if (value < last)
                {
                    throw new ArgumentException("Values must be added in ascending order");
                }
            }
            contents.Add(value);
            return true;
        }

        public override IntSet copy()
        {
            MonotonicIntSet result = new MonotonicIntSet();
            result.contents.AddRange(contents);
            return result;
        }
    }
}
