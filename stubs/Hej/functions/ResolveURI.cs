// Plain stand-in for the core engine's fn:resolve-uri function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>fn:resolve-uri; makeAbsolute resolves a relative URI against a base URI.</summary>
    public class ResolveURI : SystemFunction
    {
        /// <summary>Resolve a relative URI against a base URI (the base may be null when the relative URI is absolute).</summary>
        public static Uri makeAbsolute(string relativeURI, string baseURI)
        {
            if (baseURI == null)
            {
                return new Uri(relativeURI, UriKind.Absolute);
            }
            return new Uri(new Uri(baseURI, UriKind.Absolute), relativeURI);
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item rel = arguments[0].head();
            if (rel == null)
            {
                return EmptySequence.getInstance();
            }
            string b = arguments.Length > 1 ? arguments[1].head().getStringValue() : getStaticBaseUriString();
            return new AnyURIValue(makeAbsolute(rel.getStringValue(), b).ToString());
        }
    }
}
