// Plain stand-in for the core engine's DecimalValue: only the members that src/ uses.
namespace Saxon.Hej.value
{
    /// <summary>An xs:decimal value, or one of its subtypes (integers).</summary>
    public abstract class DecimalValue : NumericValue
    {
    }
}
