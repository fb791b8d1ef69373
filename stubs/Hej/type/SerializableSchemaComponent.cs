// Plain stand-in for the core engine's SerializableSchemaComponent, as named by src/ee/schema/AttributeGroupDecl.cs
// (Saxon.Hej.type.SerializableSchemaComponent). Every other user names the schema compiler's own
// Saxon.Eej.ee.schema.SerializableSchemaComponent (from inside that namespace), which carries the members;
// this one extends it, so that AttributeGroupDecl is one of those too.
namespace Saxon.Hej.type
{
    public interface SerializableSchemaComponent : Saxon.Eej.ee.schema.SerializableSchemaComponent
    {
    }
}
