// Plain stand-in for the core engine's ConditionalBlock class: only the members that src/ uses.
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
    /// <summary>Stand-in for a sequence constructor that contains xsl:on-empty or xsl:on-non-empty parts.</summary>
    public class ConditionalBlock : Instruction
    {
        private readonly Operand[] operanda;

        public ConditionalBlock(Expression[] children)
        {
            operanda = new Operand[children.Length];
            for (int i = 0; i < children.Length; i++)
            {
                operanda[i] = new Operand(this, children[i], OperandRole.SAME_FOCUS_ACTION);
            }
        }

        public Expression getChildExpression(int n)
        {
            return operanda[n].getChildExpression();
        }

        public int size()
        {
            return operanda.Length;
        }

        public override IEnumerable<Operand> operands()
        {
            return operanda;
        }

        public override string getExpressionName()
        {
            return "condSeq";
        }
    }
}
