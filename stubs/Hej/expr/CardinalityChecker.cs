// Plain stand-in for the core engine's CardinalityChecker class: only the members that src/ uses.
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
    /// <summary>Stand-in for a check that the operand has a required cardinality.</summary>
    public class CardinalityChecker : UnaryExpression
    {
        private readonly int requiredCardinality;
        private readonly RoleDiagnostic role;

        private CardinalityChecker(Expression sequence, int cardinality, RoleDiagnostic role) : base(sequence)
        {
            requiredCardinality = cardinality;
            this.role = role;
        }

        public static Expression makeCardinalityChecker(Expression sequence, int cardinality, RoleDiagnostic role)
        {
            CardinalityChecker c = new CardinalityChecker(sequence, cardinality, role);
            ExpressionTool.copyLocationInfo(sequence, c);
            return c;
        }

        public int getRequiredCardinality()
        {
            return requiredCardinality;
        }

        protected internal override int computeCardinality()
        {
            return requiredCardinality;
        }

        public override string getExpressionName()
        {
            return "checkCardinality";
        }
    }
}
