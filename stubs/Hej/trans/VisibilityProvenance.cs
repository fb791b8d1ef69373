// Plain stand-in for the core engine's VisibilityProvenance: only the members that src/ calls.

namespace Saxon.Hej.trans
{
    /// <summary>Where a component's visibility came from.</summary>
    public enum VisibilityProvenance
    {
        DEFAULTED,
        EXPLICIT,
        EXPOSED,
        ACCEPTED,
        DERIVED
    }
}
