// Plain stand-in for the core engine's ListType: only the members that src/ uses.
namespace Saxon.Hej.type
{
    /// <summary>A list type: a simple type whose values are space-separated lists of an item type.</summary>
    public interface ListType : SimpleType
    {
        SimpleType getItemType();
    }
}
