// Plain stand-in for the core engine's TailCallReturner interface: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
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

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for an expression that can return a tail call instead of finishing its work.
    /// By default it does all its work (process) and leaves no tail call.</summary>
    public interface TailCallReturner
    {
        TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            ((Expression)this).process(output, context);
            return null;
        }
    }
}
