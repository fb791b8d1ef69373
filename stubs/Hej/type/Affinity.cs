// Plain stand-in for the core engine's Affinity: only the values that src/ uses.
namespace Saxon.Hej.type
{
    /// <summary>The relationship between two types, as reported by the type hierarchy.</summary>
    public enum Affinity
    {
        SAME_TYPE, SUBSUMES, SUBSUMED_BY, OVERLAPS, DISJOINT
    }
}
