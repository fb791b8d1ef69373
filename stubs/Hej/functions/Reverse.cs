// Plain stand-in for the core engine's fn:reverse function: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The fn:reverse function.</summary>
    public class Reverse : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            List<Item> items = new List<Item>();
            SequenceIterator iter = arguments[0].iterate();
            Item item;
            while ((item = iter.next()) != null)
            {
                items.Add(item);
            }
            items.Reverse();
            return SequenceExtent.makeSequenceExtent(items);
        }
    }
}
