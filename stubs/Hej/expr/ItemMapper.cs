// Plain stand-in for the core engine's ItemMapper class: only the members that src/ uses.
using System;
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an item mapping function made from a delegate.</summary>
    public sealed class ItemMapper : ItemMappingFunction
    {
        private readonly Func<Item, Item> mapper;

        private ItemMapper(Func<Item, Item> mapper)
        {
            this.mapper = mapper;
        }

        public static ItemMappingFunction of(Func<Item, Item> mapper)
        {
            return new ItemMapper(mapper);
        }

        public Item mapItem(Item item)
        {
            return mapper(item);
        }
    }
}
