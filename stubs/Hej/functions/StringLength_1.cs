// Plain stand-in for the core engine's one-argument fn:string-length function: only the members that src/ uses.
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The one-argument fn:string-length function.</summary>
    public class StringLength_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item arg = arguments[0].head();
            return new Int64Value(arg == null ? 0 : arg.getUnicodeStringValue().length());
        }
    }
}
