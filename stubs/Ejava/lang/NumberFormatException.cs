// Plain stand-in for the runtime's java.lang.NumberFormatException: only the members that src/ calls.
namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Thrown when text cannot be read as a number.
    /// </summary>
    public class NumberFormatException : IllegalArgumentException
    {

        public NumberFormatException(string message) : base(message)
        {
        }
    }
}
