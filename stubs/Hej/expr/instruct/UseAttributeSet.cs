// Plain stand-in for the core engine's UseAttributeSet class: only the members that src/ uses.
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
    /// <summary>Stand-in for a use of an attribute set (xsl:use-attribute-sets).</summary>
    public class UseAttributeSet : Instruction
    {
        private readonly StructuredQName targetName;
        private bool streamable;

        public UseAttributeSet(StructuredQName name, bool streamable)
        {
            targetName = name;
            this.streamable = streamable;
        }

        public StructuredQName getTargetAttributeSetName()
        {
            return targetName;
        }

        public bool isDeclaredStreamable()
        {
            return streamable;
        }

        public override string getExpressionName()
        {
            return "useAS";
        }
    }
}
