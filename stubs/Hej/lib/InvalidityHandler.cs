// Plain stand-in for the core engine's InvalidityHandler interface: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.lib
{
    /// <summary>Receives the validation errors found in one document.</summary>
    public interface InvalidityHandler
    {
        void startReporting(string systemId);
        void reportInvalidity(Invalidity failure);
        /// <summary>Ends the document; the result (may be null) is what the handler wants to return.</summary>
        Sequence endReporting();
    }
}
