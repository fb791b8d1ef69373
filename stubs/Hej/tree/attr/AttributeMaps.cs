// Plain stand-in for the core engine's tree.attr namespace. src/ imports this namespace but names none of
// its types, so this class is empty: it only makes the namespace exist.
namespace Saxon.Hej.tree.attr
{
    /// <summary>Attribute-map helpers; nothing of it is used by src/.</summary>
    public static class AttributeMaps
    {
    }
}
