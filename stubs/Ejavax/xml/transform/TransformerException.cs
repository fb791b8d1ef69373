// Plain stand-in for the runtime's javax.xml.transform.TransformerException: only the members that src/ calls.
using System;

namespace Saxon.Ejavax.xml.transform
{
    /// <summary>
    /// An error in processing, with a message and an optional cause (the wrapped exception).
    /// </summary>
    public class TransformerException : Exception
    {
        public TransformerException(string message) : base(message)
        {
        }

        public TransformerException(string message, Exception cause) : base(message, cause)
        {
        }

        /// <summary>The wrapped exception (the cause), or null.</summary>
        public Exception getException()
        {
            return InnerException;
        }
    }
}
