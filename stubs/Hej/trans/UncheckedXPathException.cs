// Plain stand-in for the core engine's UncheckedXPathException: only the members that src/ calls.
using System;

namespace Saxon.Hej.trans
{
    /// <summary>An unchecked wrapper around an XPathException.</summary>
    public class UncheckedXPathException : Exception
    {
        private readonly XPathException cause;

        public UncheckedXPathException(XPathException cause) : base(cause.Message, cause)
        {
            this.cause = cause;
        }

        public XPathException getXPathException()
        {
            return cause;
        }
    }
}
