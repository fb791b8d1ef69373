// Plain stand-in for the core engine's Fork class: only the members that src/ uses.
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
    /// <summary>Stand-in for xsl:fork: branches evaluated against the same input.</summary>
    public class Fork : Instruction
    {
        private readonly Operand[] operanda;

        public Fork(Expression[] prongs)
        {
            operanda = new Operand[prongs.Length];
            for (int i = 0; i < prongs.Length; i++)
            {
                operanda[i] = new Operand(this, prongs[i], OperandRole.SAME_FOCUS_ACTION);
            }
        }

        public override IEnumerable<Operand> operands()
        {
            return operanda;
        }

        public override string getExpressionName()
        {
            return "fork";
        }
    }
}
