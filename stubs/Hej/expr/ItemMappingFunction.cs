// Plain stand-in for the core engine's ItemMappingFunction interface: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a function that maps one item to zero or one item (null for none).</summary>
    public interface ItemMappingFunction
    {
        Item mapItem(Item item);
    }
}
