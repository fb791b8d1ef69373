// Plain stand-in for the core engine's QuantifiedExpression class: only the members that src/ uses.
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

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a quantified expression: operator Token.SOME or Token.EVERY.</summary>
    public class QuantifiedExpression : Assignation
    {
        private int @operator;

        public int getOperator()
        {
            return @operator;
        }

        public override string getExpressionName()
        {
            return Token.tokens[@operator];
        }
    }
}
