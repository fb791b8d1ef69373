// Plain stand-in for the core engine's GeneralComparison10 class: only the members that src/ uses.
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

namespace Saxon.Hej.expr.compat
{
    /// <summary>Stand-in for a general comparison evaluated with XPath 1.0 (backwards-compatible) rules.</summary>
    public class GeneralComparison10 : BinaryExpression
    {
        public GeneralComparison10(Expression p0, int op, Expression p1) : base(p0, op, p1)
        {
        }

        public override string getExpressionName()
        {
            return "gc10";
        }
    }
}
