// Plain stand-in for the core engine's ValidationMode: only the members that src/ calls.

namespace Saxon.Hej.s9api
{
    /// <summary>Schema validation modes of the API.</summary>
    public enum ValidationMode
    {
        STRICT = Saxon.Hej.lib.Validation.STRICT,
        LAX = Saxon.Hej.lib.Validation.LAX,
        PRESERVE = Saxon.Hej.lib.Validation.PRESERVE,
        STRIP = Saxon.Hej.lib.Validation.STRIP,
        DEFAULT = Saxon.Hej.lib.Validation.DEFAULT
    }
}
