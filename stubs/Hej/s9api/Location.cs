// Plain stand-in for the core engine's Location interface: only the members that src/ calls.

namespace Saxon.Hej.s9api
{
    /// <summary>A position in a source document or module (system id, line and column).</summary>
    public interface Location
    {
        string getSystemId();
        string getPublicId();
        int getLineNumber();
        int getColumnNumber();
        /// <summary>Returns an immutable copy of this location.</summary>
        Location saveLocation();
    }
}
