// Plain stand-in for the core engine's UnicodeWriter interface: only the members that src/ and the emitters use.
using Saxon.Hej.str;

namespace Saxon.Hej.serialize
{
    /// <summary>A destination for serialized characters.</summary>
    public interface UnicodeWriter
    {
        void write(UnicodeString chars);
        void write(string chars);
        void flush();
        void close();
    }
}
