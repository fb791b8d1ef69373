// Plain stand-in for the runtime's java.util.NoSuchElementException: only the members that src/ calls.
namespace Saxon.Ejava.util
{
    /// <summary>
    /// Thrown when an iterator or optional has no element to give; a .NET InvalidOperationException.
    /// </summary>
    public class NoSuchElementException : global::System.InvalidOperationException
    {
        public NoSuchElementException()
        {
        }

        public NoSuchElementException(string message) : base(message)
        {
        }
    }
}
