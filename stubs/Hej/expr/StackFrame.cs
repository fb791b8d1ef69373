// Plain stand-in for the core engine's StackFrame class: only the members that src/ uses.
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
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the local variable slots of a function or template call.</summary>
    public class StackFrame
    {
        public static readonly StackFrame EMPTY = new StackFrame(null, new Sequence[0]);

        private readonly SlotManager map;
        private readonly Sequence[] slots;

        public StackFrame(SlotManager map, Sequence[] slots)
        {
            this.map = map;
            this.slots = slots;
        }

        public SlotManager getStackFrameMap()
        {
            return map;
        }

        public Sequence[] getStackFrameValues()
        {
            return slots;
        }
    }
}
