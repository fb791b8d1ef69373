// Plain stand-in for the core engine's TailExpression class: only the members that src/ uses.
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
    /// <summary>Stand-in for the items of a sequence from a start position (1-based) onwards.</summary>
    public class TailExpression : UnaryExpression
    {
        private readonly int start;

        public TailExpression(Expression @base, int start) : base(@base)
        {
            this.start = start;
        }

        public int getStart()
        {
            return start;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            TailExpression t = new TailExpression(getBaseExpression().copy(rebindings), start);
            ExpressionTool.copyLocationInfo(this, t);
            return t;
        }

        public override string getExpressionName()
        {
            return "tail";
        }
    }
}
