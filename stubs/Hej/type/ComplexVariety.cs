// Plain stand-in for the core engine's ComplexVariety: only the values that src/ uses.
namespace Saxon.Hej.type
{
    /// <summary>The content variety of a complex type.</summary>
    public enum ComplexVariety
    {
        EMPTY, SIMPLE, ELEMENT_ONLY, MIXED
    }
}
