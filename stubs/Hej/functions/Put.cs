// Plain stand-in for the core engine's fn:put function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The fn:put function.</summary>
    public class Put : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:put(): needs the full engine, which this stand-in does not contain");
        }
    }
}
