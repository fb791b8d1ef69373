// Plain stand-in for the core engine's ContextOriginator interface: only the members that src/ uses.

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for something that creates a new dynamic context (a marker; it has no members).</summary>
    public interface ContextOriginator
    {
    }
}
