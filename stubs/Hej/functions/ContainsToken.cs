// Plain stand-in for the core engine's fn:contains-token function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The fn:contains-token function.</summary>
    public class ContainsToken : CollatingFunctionFree
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:contains-token(): needs the full engine, which this stand-in does not contain");
        }
    }
}
