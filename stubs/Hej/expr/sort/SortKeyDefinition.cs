// Plain stand-in for the core engine's SortKeyDefinition class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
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

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a sort key (xsl:sort or an order-by spec): the key expression, as an operand
    /// of the sort expression.</summary>
    public class SortKeyDefinition : Expression
    {
        private readonly Operand sortKey;

        public SortKeyDefinition(Expression sortKey)
        {
            this.sortKey = new Operand(this, sortKey, OperandRole.ATOMIC_SEQUENCE);
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(sortKey);
        }

        public override string getExpressionName()
        {
            return "sortKey";
        }
    }
}
