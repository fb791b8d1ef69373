// Plain stand-in for the core engine's XmlProcessingIncident: only the members that src/ calls.
using System;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Hej.trans
{
    /// <summary>An error or warning described by a message, an optional code and a location.</summary>
    public class XmlProcessingIncident : XmlProcessingError
    {
        private readonly string message;
        private StructuredQName errorCode;
        private Location location;
        private bool warning;
        private bool staticError;
        private Exception cause;
        private string terminationMessage;

        public XmlProcessingIncident(string message)
        {
            this.message = message;
        }

        private XmlProcessingIncident(string message, string errorCode) : this(message)
        {
            if (errorCode != null)
            {
                this.errorCode = new StructuredQName("err", NamespaceConstant.ERR, errorCode);
            }
        }

        public XmlProcessingIncident(string message, string errorCode, Location location) : this(message, errorCode)
        {
            this.location = location;
        }

        public string getMessage()
        {
            return message;
        }

        public Location getLocation()
        {
            return location;
        }

        public StructuredQName getErrorCode()
        {
            return errorCode;
        }

        public bool isWarning()
        {
            return warning;
        }

        public bool isStaticError()
        {
            return staticError;
        }

        public void setStaticError(bool isStatic)
        {
            staticError = isStatic;
        }

        public bool isTypeError()
        {
            return false;
        }

        public void setCause(Exception cause)
        {
            this.cause = cause;
        }

        public XmlProcessingError asWarning()
        {
            warning = true;
            return this;
        }

        public string getTerminationMessage()
        {
            return terminationMessage;
        }
    }
}
