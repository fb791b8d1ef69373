// Plain stand-in for the core engine's SchemaValidationStatus: only the values that src/ uses.
namespace Saxon.Hej.type
{
    /// <summary>How far a schema component has got through fixup and validation.</summary>
    public enum SchemaValidationStatus
    {
        INITIAL, RAW, UNVALIDATED, NOT_VALIDATED, VALIDATING, VALIDATED, INVALID, INCOMPLETE, VALID
    }
}
