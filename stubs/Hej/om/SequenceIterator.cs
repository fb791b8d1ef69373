// Plain stand-in for the core engine's SequenceIterator interface: only the members that src/ calls.
namespace Saxon.Hej.om
{
    /// <summary>Iterates over the items of a sequence; next() returns null at the end.</summary>
    public interface SequenceIterator
    {
        Item next();

        void close()
        {
        }

        /// <summary>Releases the iterator's resources once it is no longer needed.</summary>
        void discharge()
        {
            close();
        }
    }
}
