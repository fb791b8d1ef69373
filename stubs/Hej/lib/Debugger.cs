// Plain stand-in for the core engine's Debugger interface: only the members that src/ calls.

namespace Saxon.Hej.lib
{
    /// <summary>A debugger attached to the configuration; src/ only tests whether one is present.</summary>
    public interface Debugger
    {
    }
}
