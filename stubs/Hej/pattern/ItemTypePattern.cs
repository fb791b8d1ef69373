// Plain stand-in for the core engine's ItemTypePattern: only the members that src/ uses.
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.pattern
{
    /// <summary>A pattern that matches every item of an item type.</summary>
    public class ItemTypePattern : Pattern
    {
        private readonly ItemType itemType;

        public ItemTypePattern(ItemType test)
        {
            itemType = test;
        }

        public override bool matches(Item item, XPathContext context)
        {
            return itemType.matches(item, context.getConfiguration().getTypeHierarchy());
        }

        public override ItemType getItemType()
        {
            return itemType;
        }
    }
}
