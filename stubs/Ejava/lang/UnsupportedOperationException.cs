// Plain stand-in for the runtime's java.lang.UnsupportedOperationException: only the members that src/ calls.
namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Thrown when an operation is not supported; a .NET NotSupportedException.
    /// </summary>
    public class UnsupportedOperationException : global::System.NotSupportedException
    {
        public UnsupportedOperationException()
        {
        }

        public UnsupportedOperationException(string message) : base(message)
        {
        }

        public UnsupportedOperationException(global::System.Exception cause) : base(cause?.Message, cause)
        {
        }
    }
}
