// Plain stand-in for the core engine's NumericComparer11 class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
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

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for the numeric comparer used under XPath 1.1 rules (strings read with the XPath number syntax).</summary>
    public class NumericComparer11 : NumericComparer
    {
        private static readonly NumericComparer11 THE_INSTANCE = new NumericComparer11();

        private NumericComparer11()
        {
        }

        public static new NumericComparer11 getInstance()
        {
            return THE_INSTANCE;
        }
    }
}
