// Plain stand-in for the core engine's s9api XsltPackage: only the members that src/ calls.
using System;
using Saxon.Hej.style;

namespace Saxon.Hej.s9api
{
    /// <summary>A compiled library package; only the full engine can make or link one.</summary>
    public class XsltPackage
    {
        private readonly StylesheetPackage stylesheetPackage;

        public StylesheetPackage getUnderlyingPreparedPackage()
        {
            return stylesheetPackage;
        }

        public XsltExecutable link()
        {
            throw new NotSupportedException("Linking a stylesheet package: needs the full engine, which this stand-in does not contain");
        }
    }
}
