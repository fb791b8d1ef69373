// Plain stand-in for the core engine's ErrorReporter interface: only the members that src/ calls.
using Saxon.Hej.s9api;

namespace Saxon.Hej.lib
{
    /// <summary>Receives errors and warnings raised during processing.</summary>
    public interface ErrorReporter
    {
        void report(XmlProcessingError error);
    }
}
