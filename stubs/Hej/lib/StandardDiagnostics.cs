// Plain stand-in for the core engine's StandardDiagnostics: only the members that src/ calls.
using System;
using Saxon.Hej.expr;

namespace Saxon.Hej.lib
{
    /// <summary>Formats diagnostics such as stack traces of the running query or stylesheet.</summary>
    public class StandardDiagnostics
    {
        public void logStackTrace(XPathContext context, Logger logger, int detail)
        {
            throw new NotSupportedException("Stack trace of the dynamic context: needs the full engine, which this stand-in does not contain");
        }
    }
}
