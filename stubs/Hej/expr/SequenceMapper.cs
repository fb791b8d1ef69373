// Plain stand-in for the core engine's SequenceMapper class: only the members that src/ uses.
using System;
using Saxon.Hej.om;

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
