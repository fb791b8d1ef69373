// Plain stand-in for the core engine's XmlProcessingException: only the members that src/ calls.
using System;
using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Hej.trans
{
    /// <summary>An XmlProcessingError that wraps an XPathException.</summary>
    public class XmlProcessingException : XmlProcessingError
    {
        private readonly XPathException exception;
        private bool warning;

        public XmlProcessingException(XPathException exception)
        {
            this.exception = exception;
        }

        public XPathException getXPathException()
        {
            return exception;
        }

        public string getMessage()
        {
            return exception.Message;
        }

        public Location getLocation()
        {
            return exception.getLocator();
        }

        public StructuredQName getErrorCode()
        {
            return exception.getErrorCodeQName();
        }

        public bool isWarning()
        {
            return warning;
        }

        public void setWarning(bool warning)
        {
            this.warning = warning;
        }

        public bool isStaticError()
        {
            return exception.isStaticError();
        }

        public bool isTypeError()
        {
            return exception.isTypeError();
        }

        public XmlProcessingError asWarning()
        {
            warning = true;
            return this;
        }

        public string getTerminationMessage()
        {
            return null;
        }
    }
}
