namespace Saxon.Api
{
    /// <summary>How documents read or produced are to be validated against schemas.</summary>
    public enum SchemaValidationMode
    {
        /// <summary>Type annotations are removed (no validation).</summary>
        None,
        /// <summary>Strict validation.</summary>
        Strict,
        /// <summary>Lax validation.</summary>
        Lax,
        /// <summary>Existing type annotations are kept.</summary>
        Preserve,
        /// <summary>No mode set: the default of the context applies.</summary>
        Unspecified
    }
}
