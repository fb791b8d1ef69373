// Plain stand-in for the core engine's RootExpression class: only the members that src/ uses.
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
    /// <summary>Stand-in for the root of the tree that contains the context node ("/").</summary>
    public class RootExpression : Expression
    {
        public override Expression copy(RebindingMap rebindings)
        {
            RootExpression r = new RootExpression();
            ExpressionTool.copyLocationInfo(this, r);
            return r;
        }

        protected internal override int computeCardinality()
        {
            return StaticProperty.EXACTLY_ONE;
        }

        public override int getIntrinsicDependencies()
        {
            return StaticProperty.DEPENDS_ON_CONTEXT_DOCUMENT;
        }

        public override int getImplementationMethod()
        {
            return EVALUATE_METHOD;
        }

        public override string getExpressionName()
        {
            return "root";
        }

        public override string toShortString()
        {
            return "/";
        }
    }
}
