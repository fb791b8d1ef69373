// Plain stand-in for the core engine's SystemFunctionCall class: only the members that src/ uses.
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
    /// <summary>Stand-in for a static call of a system function.</summary>
    public class SystemFunctionCall : StaticFunctionCall
    {
        public SystemFunctionCall(SystemFunction target, Expression[] arguments) : base(target, arguments)
        {
        }

        public new SystemFunction getTargetFunction()
        {
            return (SystemFunction)base.getTargetFunction();
        }

        /// <summary>The target function for evaluation in a dynamic context: the same bound function.</summary>
        public SystemFunction getTargetFunction(XPathContext context)
        {
            return getTargetFunction();
        }

        public override bool isCallOn(System.Type function)
        {
            return function.IsInstanceOfType(getTargetFunction());
        }

        public override string getExpressionName()
        {
            return "functionCall";
        }

        public override string toShortString()
        {
            return getTargetFunction().getFunctionName().getDisplayName() + "(...)";
        }
    }
}
