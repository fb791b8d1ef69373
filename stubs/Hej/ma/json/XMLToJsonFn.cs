// Plain stand-in for the core engine's XMLToJsonFn: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;

namespace Saxon.Hej.ma.json
{
    /// <summary>The function fn:xml-to-json; src/ only reads its registration details (options).</summary>
    public class XMLToJsonFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:xml-to-json: needs the full engine, which this stand-in does not contain");
        }
    }
}
