// Plain stand-in for the core engine's AxisIterator interface: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.tree.iter
{
    /// <summary>An iterator over nodes, such as the nodes reached along an axis.</summary>
    public interface AxisIterator : SequenceIterator
    {
        new NodeInfo next();

        Item SequenceIterator.next() => next();

        /// <summary>Lets a foreach loop read the remaining nodes.</summary>
        IEnumerator<NodeInfo> GetEnumerator()
        {
            NodeInfo n;
            while ((n = next()) != null)
            {
                yield return n;
            }
        }
    }
}
