// Plain stand-in for the core engine's ResourceResolver interface: only the members that src/ calls.
using Saxon.Ejavax.xml.transform;

namespace Saxon.Hej.lib
{
    /// <summary>Turns a request for a resource (a URI with its nature and purpose) into a Source, or null if it cannot.</summary>
    public interface JJ_ResourceResolver
    {
        Source resolve(JJ_ResourceRequest request);
    }
}
