// Plain stand-in for the core engine's FixedAttribute class: only the members that src/ uses.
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
    /// <summary>Stand-in for an xsl:attribute instruction (or literal attribute) whose name is known statically.</summary>
    public class FixedAttribute : Instruction
    {
        private readonly NodeName attributeName;

        public FixedAttribute(NodeName attributeName)
        {
            this.attributeName = attributeName;
        }

        public int getAttributeFingerprint()
        {
            return attributeName.getFingerprint();
        }

        public override bool mayCreateNewNodes()
        {
            return true;
        }

        public override string getExpressionName()
        {
            return "att";
        }
    }
}
