// Plain stand-in for the core engine's XPathException: only the members that src/ calls.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Hej.trans
{
    /// <summary>
    /// The checked exception of the engine: a dynamic, static or type error with an optional
    /// error code (a QName, by default in the standard error namespace), location and context.
    /// </summary>
    public class XPathException : Saxon.Ejavax.xml.transform.TransformerException
    {
        private StructuredQName errorCode;
        private Location locator;
        private XPathContext context;
        private bool typeError;
        private bool staticError;
        private bool globalError;
        private bool reported;

        public XPathException(string message) : base(message)
        {
        }

        public XPathException(Exception err) : base(err == null ? null : err.Message, err)
        {
        }

        public XPathException(string message, Exception err) : base(message, err)
        {
        }

        public XPathException(string message, string errorCode) : base(message)
        {
            setErrorCode(errorCode);
        }

        public XPathException(string message, string errorCode, Location loc) : base(message)
        {
            setErrorCode(errorCode);
            locator = loc;
        }

        public XPathException(string message, string errorCode, XPathContext context) : base(message)
        {
            setErrorCode(errorCode);
            this.context = context;
        }

        /// <summary>Wraps any exception, returning it unchanged if it already is an XPathException.</summary>
        public static XPathException makeXPathException(Exception err)
        {
            if (err is XPathException xe)
            {
                return xe;
            }
            if (err.InnerException is XPathException inner)
            {
                return inner;
            }
            return new XPathException(err);
        }

        /// <summary>Builds an exception carrying the message, code and location of a reported error.</summary>
        public static XPathException fromXmlProcessingError(XmlProcessingError error)
        {
            if (error is XmlProcessingException xpe)
            {
                return xpe.getXPathException();
            }
            XPathException e = new XPathException(error.getMessage());
            e.setLocation(error.getLocation());
            e.setErrorCodeQName(error.getErrorCode());
            e.setIsStaticError(error.isStaticError());
            e.setIsTypeError(error.isTypeError());
            return e;
        }

        public string getMessage()
        {
            return Message;
        }

        public void setErrorCode(string code)
        {
            if (code != null)
            {
                errorCode = new StructuredQName("err", NamespaceConstant.ERR, code);
            }
        }

        public void setErrorCodeQName(StructuredQName code)
        {
            errorCode = code;
        }

        public StructuredQName getErrorCodeQName()
        {
            return errorCode;
        }

        public string getErrorCodeLocalPart()
        {
            return errorCode == null ? null : errorCode.getLocalPart();
        }

        public void setLocation(Location loc)
        {
            locator = loc;
        }

        public void setLocator(Location loc)
        {
            locator = loc;
        }

        public Location getLocator()
        {
            return locator;
        }

        /// <summary>Sets the location only if none is known yet.</summary>
        public void maybeSetLocation(Location here)
        {
            if (here != null && (locator == null || locator.getLineNumber() == -1))
            {
                locator = here;
            }
        }

        public void setXPathContext(XPathContext context)
        {
            this.context = context;
        }

        public XPathContext getXPathContext()
        {
            return context;
        }

        /// <summary>Sets the context only if none is known yet.</summary>
        public void maybeSetContext(XPathContext context)
        {
            if (this.context == null)
            {
                this.context = context;
            }
        }

        public void setIsTypeError(bool isTypeError)
        {
            typeError = isTypeError;
        }

        public bool isTypeError()
        {
            return typeError;
        }

        public void setIsStaticError(bool isStatic)
        {
            staticError = isStatic;
        }

        public bool isStaticError()
        {
            return staticError;
        }

        public void setIsGlobalError(bool isGlobal)
        {
            globalError = isGlobal;
        }

        public bool isGlobalError()
        {
            return globalError;
        }

        public void setHasBeenReported(bool reported)
        {
            this.reported = reported;
        }

        public bool hasBeenReported()
        {
            return reported;
        }
    }
}
