// Plain stand-in for the core engine's SchemaNodeTest marker interface: only the members that src/ uses.
namespace Saxon.Hej.pattern
{
    /// <summary>Marks the node tests schema-element() and schema-attribute().</summary>
    public interface SchemaNodeTest
    {
    }
}
