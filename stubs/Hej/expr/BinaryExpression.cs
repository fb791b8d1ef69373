// Plain stand-in for the core engine's BinaryExpression class: only the members that src/ uses.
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
    /// <summary>Stand-in for an expression with two operands and an operator (a Token code).</summary>
    public abstract class BinaryExpression : Expression
    {
        private readonly Operand lhs;
        private readonly Operand rhs;
        protected int @operator;

        public BinaryExpression(Expression p0, int op, Expression p1)
        {
            @operator = op;
            lhs = new Operand(this, p0, getOperandRole(0));
            rhs = new Operand(this, p1, getOperandRole(1));
        }

        protected virtual OperandRole getOperandRole(int arg)
        {
            return OperandRole.SINGLE_ATOMIC;
        }

        public Expression getLhsExpression()
        {
            return lhs.getChildExpression();
        }

        public Expression getRhsExpression()
        {
            return rhs.getChildExpression();
        }

        public void setRhsExpression(Expression child)
        {
            rhs.setChildExpression(child);
        }

        public int getOperator()
        {
            return @operator;
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(lhs, rhs);
        }

        public override string toShortString()
        {
            return getLhsExpression().toShortString() + " " + Token.tokens[@operator] + " " + getRhsExpression().toShortString();
        }
    }
}
