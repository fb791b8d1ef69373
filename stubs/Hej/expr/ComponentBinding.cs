// Plain stand-in for the core engine's ComponentBinding class: only the members that src/ uses.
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
    /// <summary>Stand-in for the binding from a reference in one component to another component,
    /// identified by its symbolic name.</summary>
    public class ComponentBinding
    {
        private readonly SymbolicName name;
        private readonly Component target;

        public ComponentBinding(SymbolicName name, Component target)
        {
            this.name = name;
            this.target = target;
        }

        public SymbolicName getSymbolicName()
        {
            return name;
        }

        public Component getTarget()
        {
            return target;
        }
    }
}
