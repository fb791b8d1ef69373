// Plain stand-in for the core engine's GroupIterator interface: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for an iterator over groups: it delivers the first item of each group and
    /// gives access to the current group and its grouping key.</summary>
    public interface GroupIterator : SequenceIterator
    {
    }
}
