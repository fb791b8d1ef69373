using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema
{
    /// <summary>A schema component that can be written to an SCM export of a schema.</summary>
    public interface SerializableSchemaComponent : SchemaComponent
    {
        /// <summary>Write the component to the export.</summary>
        void serialize(SchemaModelSerializer serializer);
    }
}
