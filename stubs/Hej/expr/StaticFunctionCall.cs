// Plain stand-in for the core engine's StaticFunctionCall class: only the members that src/ uses.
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
    /// <summary>Stand-in for a static call of a known function: the target and the argument operands.</summary>
    public class StaticFunctionCall : Expression
    {
        private readonly Function target;
        private readonly OperandArray operanda;

        public StaticFunctionCall(Function target, Expression[] arguments)
        {
            this.target = target;
            operanda = new OperandArray(this, arguments, OperandRole.NAVIGATE);
        }

        public virtual Function getTargetFunction()
        {
            return target;
        }

        public OperandArray getOperanda()
        {
            return operanda;
        }

        public Expression getArg(int n)
        {
            return operanda.getOperand(n).getChildExpression();
        }

        public int getArity()
        {
            return operanda.getNumberOfOperands();
        }

        public Expression[] getArguments()
        {
            Expression[] args = new Expression[getArity()];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = getArg(i);
            }
            return args;
        }

        public override IEnumerable<Operand> operands()
        {
            return operanda;
        }

        public override string getExpressionName()
        {
            return "staticFunctionCall";
        }
    }
}
