// Plain stand-in for the core engine's LastPositionFinder interface: an iterator that may know its length in advance.
namespace Saxon.Hej.om
{
    public interface LastPositionFinder
    {
        /// <summary>True if getLength() can be called on this iterator.</summary>
        bool supportsGetLength();

        /// <summary>The number of items in the sequence (the XPath last()).</summary>
        int getLength();
    }
}
