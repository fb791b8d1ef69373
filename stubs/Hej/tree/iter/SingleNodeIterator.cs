// Plain stand-in for the core engine's SingleNodeIterator: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.tree.iter
{
    /// <summary>An axis iterator over exactly one node.</summary>
    public class SingleNodeIterator : SingleItemIterator<NodeInfo>, AxisIterator
    {
        private SingleNodeIterator(NodeInfo value) : base(value)
        {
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

        public override SequenceIterator getReverseIterator() { return new SingleNodeIterator(item); }
    }
}
