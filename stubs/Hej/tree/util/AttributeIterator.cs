// Plain stand-in for the core engine's AttributeIterator: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;

namespace Saxon.Hej.tree.util
{
    /// <summary>Delivers the attributes of an element, taken from its attribute map, as parentless-looking attribute nodes whose parent is the element.</summary>
    public class AttributeIterator : AxisIterator, LookaheadIterator
    {
        private readonly NodeInfo element;
        private readonly List<AttributeInfo> atts = new List<AttributeInfo>();
        private int index = 0;

        public AttributeIterator(NodeInfo element, AttributeMap attributes)
        {
            this.element = element;
            foreach (AttributeInfo a in attributes)
            {
                atts.Add(a);
            }
        }

        public NodeInfo next()
        {
            if (index >= atts.Count)
            {
                return null;
            }
            AttributeInfo a = atts[index];
            return new Saxon.Hej.tree.linked.AttributeImpl(element, a, index++);
        }

        public void close() { }
    }
}
