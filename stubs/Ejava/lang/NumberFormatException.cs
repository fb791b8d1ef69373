// Plain stand-in for the runtime's java.lang.NumberFormatException: only the members that src/ calls.
namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Thrown when text cannot be read as a number; a .NET FormatException, which is what its
    /// callers catch.
    /// </summary>
    public class NumberFormatException : global::System.FormatException
    {

        public NumberFormatException(string message) : base(message)
        {
        }
    }
}
