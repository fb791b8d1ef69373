// Plain stand-in for the core engine's fn:contains function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The fn:contains function.</summary>
    public class Contains : CollatingFunctionFree
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:contains(): needs the full engine, which this stand-in does not contain");
        }
    }
}
