// Plain stand-in for the core engine's UTF8Writer: only the members that src/ calls.
using System.IO;
using System.Text;

namespace Saxon.Hej.serialize
{
    /// <summary>A character writer that encodes what it is given as UTF-8 (without a byte order mark) onto a byte stream.</summary>
    public class UTF8Writer : StreamWriter
    {
        public UTF8Writer(Stream destination) : base(destination, new UTF8Encoding(false)) { }
    }
}
