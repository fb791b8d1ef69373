// Plain stand-in for the core engine's MappingIterator class: only the members that src/ uses.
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
    /// <summary>Stand-in for an iterator that maps each item of a base iterator to a sequence and
    /// delivers the concatenation of the results.</summary>
    public class MappingIterator : SequenceIterator
    {
        private readonly SequenceIterator @base;
        private readonly SequenceMapper action;
        private SequenceIterator results;

        public MappingIterator(SequenceIterator @base, SequenceMapper action)
        {
            this.@base = @base;
            this.action = action;
        }

        public static SequenceIterator map(SequenceIterator @base, SequenceMapper action)
        {
            return new MappingIterator(@base, action);
        }

        public Item next()
        {
            while (true)
            {
                if (results != null)
                {
                    Item nextItem = results.next();
                    if (nextItem != null)
                    {
                        return nextItem;
                    }
                    results = null;
                }
                Item nextSource = @base.next();
                if (nextSource == null)
                {
                    return null;
                }
                results = action.map(nextSource);
            }
        }

        public void close()
        {
            if (results != null)
            {
                results.close();
            }
            @base.close();
        }
    }
}
