// Plain stand-in for the core engine's ItemType: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.type
{
    /// <summary>The type of an item: an atomic type, a node test, a function/map/array type ...</summary>
    public interface ItemType
    {
        bool isAtomicType();
        bool isPlainType();
        bool matches(Item item, TypeHierarchy th);
        ItemType getPrimitiveItemType();
        int getPrimitiveType();
        UType getUType();
        PlainType getAtomizedItemType();
        double getDefaultPriority();
        string getBasicAlphaCode();
        string toExportString();
    }
}
