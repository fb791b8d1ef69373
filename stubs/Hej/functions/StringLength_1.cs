// Plain stand-in for the core engine's one-argument fn:string-length function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The one-argument fn:string-length function.</summary>
    public class StringLength_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:string-length(): needs the full engine, which this stand-in does not contain");
        }
    }
}
