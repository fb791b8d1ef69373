// Plain stand-in for the core engine's AccumulatorRule class: only the members that src/ uses.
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
using Saxon.Hej.trans.rules;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr.accum
{
    /// <summary>Stand-in for an xsl:accumulator-rule: the new-value expression, its stack frame, and
    /// whether it applies after the node's descendants (and captures the node).</summary>
    public class AccumulatorRule : RuleTarget
    {
        private readonly Expression newValueExpression;
        private readonly SlotManager stackFrameMap;
        private readonly bool postDescent;
        private bool capturing;

        public AccumulatorRule(Expression newValueExpression, SlotManager stackFrameMap, bool postDescent)
        {
            this.newValueExpression = newValueExpression;
            this.stackFrameMap = stackFrameMap;
            this.postDescent = postDescent;
        }

        public Expression getNewValueExpression()
        {
            return newValueExpression;
        }

        public SlotManager getStackFrameMap()
        {
            return stackFrameMap;
        }

        public bool isPostDescent()
        {
            return postDescent;
        }

        public bool isCapturing()
        {
            return capturing;
        }
    }
}
