namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// A schema component that can carry a default or fixed value: an element declaration, an
    /// attribute declaration or an attribute use. All of these are written to SCM exports.
    /// </summary>
    public interface ComponentWithValueConstraint : SerializableSchemaComponent
    {
        /// <summary>Set the default or fixed value.</summary>
        void setValueConstraint(ValueConstraint constraint);
    }
}
