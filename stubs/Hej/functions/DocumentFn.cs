// Plain stand-in for the core engine's XSLT document() function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.s9api;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The XSLT document() function; loading and parsing documents is engine work.</summary>
    public class DocumentFn : SystemFunction
    {
        /// <summary>Load the document at href (resolved against baseURI) and return its document node.</summary>
        public static NodeInfo makeDoc(string href, string baseURI, PackageData packageData, ParseOptions options, XPathContext c, Location locator, bool silent)
        {
            throw new NotSupportedException("document loading: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Parse the document at href and send its events to the receiver.</summary>
        public static void sendDoc(string href, string baseURI, PackageData packageData, XPathContext c, Location locator, Receiver output, ParseOptions parseOptions)
        {
            throw new NotSupportedException("document loading: needs the full engine, which this stand-in does not contain");
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("document(): needs the full engine, which this stand-in does not contain");
        }
    }
}
