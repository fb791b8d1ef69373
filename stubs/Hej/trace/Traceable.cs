// Plain stand-in for the core engine's Traceable interface: only the members that src/ uses.
namespace Saxon.Hej.trace
{
    /// <summary>A construct that can be reported to a trace listener.</summary>
    public interface Traceable
    {
    }
}
