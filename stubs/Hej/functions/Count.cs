// Plain stand-in for the core engine's fn:count function: only the members that src/ uses.
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The fn:count function.</summary>
    public class Count : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            SequenceIterator iter = arguments[0].iterate();
            long n = 0;
            while (iter.next() != null)
            {
                n++;
            }
            return new Int64Value(n);
        }
    }
}
