// Plain stand-in for the core engine's CompareToConstant class: only the members that src/ uses.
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
    /// <summary>Stand-in for a comparison of an operand with a constant.</summary>
    public abstract class CompareToConstant : UnaryExpression, ComparisonExpression
    {
        protected int @operator;

        public CompareToConstant(Expression p0) : base(p0)
        {
        }

        public Expression getLhsExpression()
        {
            return getBaseExpression();
        }

        public abstract Expression getRhsExpression();

        public abstract AtomicComparer getAtomicComparer();

        public int getSingletonOperator()
        {
            return @operator;
        }

        public bool convertsUntypedToOther()
        {
            return false;
        }
    }
}
