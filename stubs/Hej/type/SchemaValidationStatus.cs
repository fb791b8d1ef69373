// Plain stand-in for the core engine's SchemaValidationStatus: only the values that src/ uses.
namespace Saxon.Hej.type
{
    /// <summary>How far a schema component has got through fixup and validation. src/ names the
    /// state of a new component, not yet checked, in four ways and the checked state in two: each
    /// is one value here, and the first is the state a new component is in.</summary>
    public enum SchemaValidationStatus
    {
        UNVALIDATED, INITIAL = UNVALIDATED, RAW = UNVALIDATED, NOT_VALIDATED = UNVALIDATED,
        VALIDATING, VALIDATED, VALID = VALIDATED, INVALID, INCOMPLETE
    }
}
