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
        private StylesheetPackage topLevelPackage;

        private readonly Configuration config;

        public PreparedStylesheet(Configuration config) : base(config)
        {
            this.config = config;
        }

        public new Configuration getConfiguration()
        {
            return config;
        }

        public new StylesheetPackage getTopLevelPackage()
        {
            return topLevelPackage;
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
