// Plain stand-in for the core engine's two-argument fn:subsequence function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The two-argument fn:subsequence function.</summary>
    public class Subsequence_2 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:subsequence(): needs the full engine, which this stand-in does not contain");
        }
    }
}
