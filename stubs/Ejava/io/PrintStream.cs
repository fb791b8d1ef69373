// Plain stand-in for the runtime's java.io.PrintStream: only the members that src/ calls.
using System.IO;

namespace Saxon.Ejava.io
{
    /// <summary>
    /// A text writer over a byte stream (UTF-8, flushed after every write), so that the text
    /// written is in the stream at once.
    /// </summary>
    public class PrintStream : StreamWriter
    {
        public PrintStream(Stream output) : base(output)
        {
            AutoFlush = true;
        }
    }
}
