// Plain stand-in for the runtime's java.io.FileNotFoundException: only the members that src/ calls.
namespace Saxon.Ejava.io
{
    /// <summary>
    /// Thrown when a file cannot be opened for reading or created for writing.
    /// </summary>
    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }
}
