// Plain stand-in for the runtime's java.lang.AssertionError: only the members that src/ calls.
namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Thrown when something that should never happen has happened.
    /// </summary>
    public class AssertionError : global::System.Exception
    {
        public AssertionError()
        {
        }

        public AssertionError(string message) : base(message)
        {
        }

        /// <summary>
        /// The detail becomes the message; when it is an exception it is also the cause.
        /// </summary>
        public AssertionError(object detail)
            : base(detail is global::System.Exception e ? e.Message : detail?.ToString(),
                   detail as global::System.Exception)
        {
        }
    }
}
