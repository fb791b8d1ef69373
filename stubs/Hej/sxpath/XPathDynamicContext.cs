// Plain stand-in for the core engine's XPathDynamicContext: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;

namespace Saxon.Hej.sxpath
{
    /// <summary>The dynamic context for evaluating a free-standing XPath expression; it wraps an XPath context.</summary>
    public class XPathDynamicContext
    {
        private readonly XPathContextMajor contextObject;

        public XPathContextMajor getXPathContextObject()
        {
            return contextObject;
        }

        /// <summary>Give a declared variable its value for this evaluation.</summary>
        public void setVariable(XPathVariable variable, Sequence value)
        {
            throw new NotSupportedException("setting an XPath variable value: needs the full engine, which this stand-in does not contain");
        }

        public void setResourceResolver(JJ_ResourceResolver resolver)
        {
            throw new NotSupportedException("resource resolution for XPath evaluation: needs the full engine, which this stand-in does not contain");
        }

        public void setCollectionFinder(CollectionFinder finder)
        {
            throw new NotSupportedException("collections for XPath evaluation: needs the full engine, which this stand-in does not contain");
        }

        public ErrorReporter getErrorReporter()
        {
            return contextObject.getController().getErrorReporter();
        }
    }
}
