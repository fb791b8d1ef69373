// Plain stand-in for the core engine's SchemaDeclaration: only the members that src/ uses.
namespace Saxon.Hej.type
{
    /// <summary>An element or attribute declaration in a schema.</summary>
    public interface SchemaDeclaration
    {
        SchemaType getType();
    }
}
