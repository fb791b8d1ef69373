// Plain stand-in for the runtime's java.lang.IllegalStateException: only the members that src/ calls.
namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Thrown when a method is called at a time the object's state does not allow; a .NET InvalidOperationException.
    /// </summary>
    public class IllegalStateException : global::System.InvalidOperationException
    {
        public IllegalStateException()
        {
        }

        public IllegalStateException(string message) : base(message)
        {
        }

        public IllegalStateException(global::System.Exception cause) : base(cause?.Message, cause)
        {
        }
    }
}
