// Plain stand-in for the core engine's SingleNodeIterator: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.tree.iter
{
    /// <summary>An axis iterator over exactly one node.</summary>
    public class SingleNodeIterator : AxisIterator, LookaheadIterator, ReversibleIterator, LastPositionFinder
    {
        private readonly NodeInfo item;
        private bool gone = false;

        private SingleNodeIterator(NodeInfo value)
        {
            item = value;
        }

        /// <summary>Makes an iterator over one node, or over nothing if the node is null.</summary>
        public static AxisIterator makeIterator(NodeInfo item)
        {
            if (item == null)
            {
                return EmptyIterator.ofNodes();
            }
            return new SingleNodeIterator(item);
        }

        public bool hasNext() { return !gone; }

        public NodeInfo next()
        {
            if (gone)
            {
                return null;
            }
            gone = true;
            return item;
        }

        public bool supportsGetLength() { return true; }
        public int getLength() { return 1; }
        public SequenceIterator getReverseIterator() { return new SingleNodeIterator(item); }
        public void close() { }
    }
}
