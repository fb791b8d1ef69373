// Plain stand-in for the core engine's IntSet interface: a set of int values.
namespace Saxon.Hej.z
{
    /// <summary>A set of integers. The immutable implementations return new sets from add-like operations via mutableCopy().</summary>
    public interface IntSet
    {
        bool contains(int value);

        /// <summary>Adds the value; returns true if it was not already present.</summary>
        bool add(int value);

        int size();

        bool isEmpty();

        IntIterator iterator();

        /// <summary>An independent copy (immutable sets may return themselves).</summary>
        IntSet copy();

        /// <summary>An independent copy that can be changed.</summary>
        IntSet mutableCopy()
        {
            IntHashSet result = new IntHashSet(size());
            IntIterator it = iterator();
            while (it.hasNext())
            {
                result.add(it.next());
            }
            return result;
        }

        bool containsAll(IntSet other)
        {
            IntIterator it = other.iterator();
            while (it.hasNext())
            {
                if (!contains(it.next()))
                {
                    return false;
                }
            }
            return true;
        }

        IntSet union(IntSet other)
        {
            IntSet result = mutableCopy();
            IntIterator it = other.iterator();
            while (it.hasNext())
            {
                result.add(it.next());
            }
            return result;
        }
    }
}
