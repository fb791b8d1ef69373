// Plain stand-in for the core engine's AnyExternalObject: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.value
{
    /// <summary>An item that wraps an arbitrary .NET object.</summary>
    public interface AnyExternalObject : Item
    {
        object getWrappedObject();
    }
}
