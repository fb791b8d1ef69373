// Plain stand-in for the runtime's java.lang.NullPointerException: only the members that src/ calls.
namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Thrown when a required value is null; a .NET NullReferenceException.
    /// </summary>
    public class NullPointerException : global::System.NullReferenceException
    {
        public NullPointerException()
        {
        }

        public NullPointerException(string message) : base(message)
        {
        }
    }
}
