// Plain stand-in for the core engine's UnaryExpression class: only the members that src/ uses.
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
    /// <summary>Stand-in for an expression with a single operand.</summary>
    public abstract class UnaryExpression : Expression
    {
        private readonly Operand operand;

        public UnaryExpression(Expression p0)
        {
            operand = new Operand(this, p0, getOperandRole());
        }

        protected virtual OperandRole getOperandRole()
        {
            return OperandRole.SAME_FOCUS_ACTION;
        }

        public Operand getOperand()
        {
            return operand;
        }

        public Expression getBaseExpression()
        {
            return operand.getChildExpression();
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(operand);
        }

        public override string toShortString()
        {
            return getExpressionName() + "(" + getBaseExpression().toShortString() + ")";
        }
    }
}
