// Plain stand-in for the core engine's OpenContentVariety: only the values that src/ uses.
namespace Saxon.Hej.type
{
    /// <summary>The open-content mode of a complex type (XSD 1.1).</summary>
    public enum OpenContentVariety
    {
        ABSENT, NONE, INTERLEAVE, SUFFIX
    }
}
