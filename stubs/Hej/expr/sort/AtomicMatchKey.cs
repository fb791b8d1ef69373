// Plain stand-in for the core engine's AtomicMatchKey interface: only the members that src/ uses.

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a key used to compare atomic values for equality: two values match when
    /// their keys are equal (Equals and GetHashCode).</summary>
    public interface AtomicMatchKey
    {
    }
}
