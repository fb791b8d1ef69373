// Plain stand-in for the core engine's UnicodeWriterResult: only the members that src/ calls.
using Saxon.Ejavax.xml.transform;

namespace Saxon.Hej.serialize
{
    /// <summary>A result that writes serialized output to a given UnicodeWriter.</summary>
    public class UnicodeWriterResult : Result
    {
        private readonly UnicodeWriter writer;

        public UnicodeWriter getUnicodeWriter() { return writer; }
    }
}
