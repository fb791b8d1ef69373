// Plain stand-in for the core engine's PreparedStylesheet: only the members that src/ calls.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.serialize;
using Saxon.Hej.style;
using Saxon.Hej.trans;

namespace Saxon.Hej
{
    /// <summary>A compiled stylesheet, ready to be run by an XsltController.</summary>
    public class PreparedStylesheet : Executable
    {
        private readonly Dictionary<string, PreparedStylesheet> nextStylesheetCache = new Dictionary<string, PreparedStylesheet>();

        public PreparedStylesheet(Configuration config) : base(config)
        {
        }

        /// <summary>The package the stylesheet was compiled from, which only the stylesheet compiler sets.</summary>
        public new StylesheetPackage getTopLevelPackage()
        {
            throw new NotSupportedException("Top-level package of a compiled stylesheet: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>A stylesheet named by saxon:next-in-chain, cached by its href and base URI.</summary>
        public PreparedStylesheet getCachedStylesheet(string href, string baseURI)
        {
            return nextStylesheetCache.TryGetValue(baseURI + " " + href, out PreparedStylesheet p) ? p : null;
        }

        public void putCachedStylesheet(string href, string baseURI, PreparedStylesheet pss)
        {
            nextStylesheetCache[baseURI + " " + href] = pss;
        }

        public XsltController newController()
        {
            return new XsltController(getConfiguration(), this);
        }

        public SerializationProperties getDeclaredSerializationProperties()
        {
            throw new NotSupportedException("Declared serialization properties of a stylesheet: need the full engine, which this stand-in does not contain");
        }
    }
}
