// Plain stand-in for the runtime's java.io.IOException: only the members that src/ calls.
namespace Saxon.Ejava.io
{
    /// <summary>
    /// An input/output failure; a .NET IOException, so handlers of either kind catch it.
    /// </summary>
    public class IOException : global::System.IO.IOException
    {
        public IOException(string message) : base(message)
        {
        }
    }
}
