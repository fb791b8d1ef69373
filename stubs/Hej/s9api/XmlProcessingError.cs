// Plain stand-in for the core engine's XmlProcessingError interface: only the members that src/ calls.
using System;
using Saxon.Hej.om;

namespace Saxon.Hej.s9api
{
    /// <summary>An error or warning reported to an ErrorReporter.</summary>
    public interface XmlProcessingError
    {
        string getMessage();
        Location getLocation();
        StructuredQName getErrorCode();
        bool isWarning();
        bool isStaticError();
        bool isTypeError();
    }
}
