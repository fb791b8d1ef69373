// Plain stand-in for the core engine's ItemMapper class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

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
