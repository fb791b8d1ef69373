// Plain stand-in for the core engine's SequenceMapper class: only the members that src/ uses.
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
    /// <summary>Stand-in for a function that maps one item to a sequence (given as an iterator, or null for none).</summary>
    public abstract class SequenceMapper
    {
        public abstract SequenceIterator map(Item item);

        /// <summary>A sequence mapper made from a delegate.</summary>
        public sealed class Lambda : SequenceMapper
        {
            private readonly Func<Item, SequenceIterator> mapper;

            public Lambda(Func<Item, SequenceIterator> mapper)
            {
                this.mapper = mapper;
            }

            public override SequenceIterator map(Item item)
            {
                return mapper(item);
            }
        }
    }
}
