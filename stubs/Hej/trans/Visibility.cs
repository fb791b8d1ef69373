// Plain stand-in for the core engine's Visibility: only the members that src/ calls.

namespace Saxon.Hej.trans
{
    /// <summary>The visibility of a component in an XSLT package.</summary>
    public enum Visibility
    {
        PUBLIC,
        PRIVATE,
        FINAL,
        ABSTRACT,
        HIDDEN
    }
}
