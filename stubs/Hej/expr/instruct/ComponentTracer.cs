// Plain stand-in for the core engine's ComponentTracer class: only the members that src/ uses.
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
    /// <summary>Stand-in for a wrapper that notifies a trace listener around the body of a component.</summary>
    public class ComponentTracer : Instruction
    {
        private readonly Operand baseOp;

        public ComponentTracer(Expression child)
        {
            baseOp = new Operand(this, child, OperandRole.SAME_FOCUS_ACTION);
        }

        public Expression getChild()
        {
            return baseOp.getChildExpression();
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(baseOp);
        }

        public override string getExpressionName()
        {
            return "componentTracer";
        }
    }
}
