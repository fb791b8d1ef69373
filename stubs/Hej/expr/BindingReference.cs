// Plain stand-in for the core engine's BindingReference interface: only the members that src/ uses.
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
    /// <summary>Stand-in for an expression that refers to a binding.</summary>
    public interface BindingReference
    {
        void setStaticType(SequenceType type, GroundedValue constantValue, int properties);
        void fixup(Binding binding);
    }
}
