// Plain stand-in for the core engine's AttributeSet class: only the members that src/ uses.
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
    /// <summary>Stand-in for a named attribute set.</summary>
    public class AttributeSet : Actor
    {
        private StructuredQName attributeSetName;
        private bool declaredStreamable;

        public override SymbolicName getSymbolicName()
        {
            return new SymbolicName(StandardNames.XSL_ATTRIBUTE_SET, attributeSetName);
        }

        public override StructuredQName getObjectName()
        {
            return attributeSetName;
        }

        public bool isDeclaredStreamable()
        {
            return declaredStreamable;
        }

        public void setDeclaredStreamable(bool value)
        {
            declaredStreamable = value;
        }
    }
}
