// Plain stand-in for the core engine's IntIterator interface: an iterator over int values.
namespace Saxon.Hej.z
{
    public interface IntIterator
    {
        bool hasNext();

        int next();
    }
}
