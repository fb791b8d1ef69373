// Plain stand-in for the runtime's java.lang.IllegalArgumentException: only the members that src/ calls.
namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Thrown for an unacceptable argument; a .NET ArgumentException.
    /// </summary>
    public class IllegalArgumentException : global::System.ArgumentException
    {
        public IllegalArgumentException()
        {
        }

        public IllegalArgumentException(string message) : base(message)
        {
        }

        public IllegalArgumentException(string message, global::System.Exception cause) : base(message, cause)
        {
        }
    }
}
