// Plain stand-in for the core engine's UserSchemaComponent, as named by src/ee/schema/AttributeGroupDecl.cs
// (Saxon.Hej.type.UserSchemaComponent). Every other user names the schema compiler's own
// Saxon.Eej.ee.schema.UserSchemaComponent (from inside that namespace), which carries the members;
// this one extends it, so that AttributeGroupDecl is one of those too.
namespace Saxon.Hej.type
{
    public interface UserSchemaComponent : Saxon.Eej.ee.schema.UserSchemaComponent
    {
    }
}
