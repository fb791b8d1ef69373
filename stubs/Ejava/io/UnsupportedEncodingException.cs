// Plain stand-in for the runtime's java.io.UnsupportedEncodingException: only the members that src/ calls.
namespace Saxon.Ejava.io
{
    /// <summary>
    /// Thrown when a character encoding name is not known; the message is the name.
    /// </summary>
    public class UnsupportedEncodingException : IOException
    {
        public UnsupportedEncodingException(string encoding) : base(encoding)
        {
        }
    }
}
