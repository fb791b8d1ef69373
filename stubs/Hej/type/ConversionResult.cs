// Plain stand-in for the core engine's ConversionResult: only the members that src/ uses.
using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>The result of a conversion: either an atomic value or a ValidationFailure.</summary>
    public interface ConversionResult
    {
        /// <summary>Returns the value, or throws the failure as an exception.</summary>
        AtomicValue asAtomic();
    }
}
