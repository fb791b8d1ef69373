// Plain stand-in for the core engine's fn:empty function: only the members that src/ uses.
using Saxon.Hej.expr;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The fn:empty function.</summary>
    public class Empty : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return BooleanValue.get(arguments[0].head() == null);
        }
    }
}
