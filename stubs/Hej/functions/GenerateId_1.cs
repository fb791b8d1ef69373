// Plain stand-in for the core engine's one-argument fn:generate-id function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The one-argument fn:generate-id function.</summary>
    public class GenerateId_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:generate-id(): needs the full engine, which this stand-in does not contain");
        }
    }
}
