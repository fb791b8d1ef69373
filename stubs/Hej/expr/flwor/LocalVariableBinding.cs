// Plain stand-in for the core engine's LocalVariableBinding class: only the members that src/ uses.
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

namespace Saxon.Hej.expr.flwor
{
    /// <summary>Stand-in for a local variable bound by a FLWOR clause: name, type and slot.</summary>
    public class LocalVariableBinding : LocalBinding
    {
        private readonly StructuredQName variableName;
        private SequenceType requiredType;
        private int slotNumber = -999;
        private bool indexed;

        public LocalVariableBinding(StructuredQName name, SequenceType type)
        {
            variableName = name;
            requiredType = type;
        }

        public StructuredQName getVariableQName()
        {
            return variableName;
        }

        public SequenceType getRequiredType()
        {
            return requiredType;
        }

        public int getLocalSlotNumber()
        {
            return slotNumber;
        }

        public void setSlotNumber(int nr)
        {
            slotNumber = nr;
        }

        public bool isGlobal()
        {
            return false;
        }

        public bool isAssignable()
        {
            return false;
        }

        public void setIndexedVariable()
        {
            indexed = true;
        }

        public bool isIndexedVariable()
        {
            return indexed;
        }

        public Sequence evaluateVariable(XPathContext context)
        {
            return context.getStackFrame().getStackFrameValues()[slotNumber];
        }
    }
}
