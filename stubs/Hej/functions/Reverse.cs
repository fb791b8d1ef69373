// Plain stand-in for the core engine's fn:reverse function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The fn:reverse function.</summary>
    public class Reverse : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:reverse(): needs the full engine, which this stand-in does not contain");
        }
    }
}
