// Plain stand-in for the core engine's fn:doc function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The fn:doc function.</summary>
    public class Doc : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:doc(): needs the full engine, which this stand-in does not contain");
        }
    }
}
