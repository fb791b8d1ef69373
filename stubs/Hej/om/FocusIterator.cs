// Plain stand-in for the core engine's FocusIterator interface: an iterator that knows its current item and position.

namespace Saxon.Hej.om
{
    public interface FocusIterator : SequenceIterator, LastPositionFinder
    {
        Item current();

        int position();
    }
}
