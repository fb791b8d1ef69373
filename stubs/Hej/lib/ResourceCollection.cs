// Plain stand-in for the core engine's ResourceCollection interface: only the members that src/ calls.

namespace Saxon.Hej.lib
{
    /// <summary>A collection of resources, as returned for a collection URI.</summary>
    public interface ResourceCollection
    {
    }
}
