using System;

namespace Saxon.Api
{
    /// <summary>
    /// The exception thrown by the API when processing fails. When it wraps an exception of the
    /// engine (such as a validation or schema failure) that exception is its InnerException.
    /// </summary>
    public class SaxonApiException : Exception
    {
        public SaxonApiException(string message) : base(message)
        {
        }

        public SaxonApiException(Exception cause) : base(cause == null ? null : cause.Message, cause)
        {
        }

        public SaxonApiException(string message, Exception cause) : base(message, cause)
        {
        }
    }
}
