// Plain stand-in for the core engine's DocumentSorter class: only the members that src/ uses.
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
    /// <summary>Stand-in for the sorting of the operand's nodes into document order, removing duplicates.</summary>
    public class DocumentSorter : UnaryExpression
    {
        public DocumentSorter(Expression @base) : base(@base)
        {
        }

        protected internal override int computeSpecialProperties()
        {
            return getBaseExpression().getSpecialProperties() | StaticProperty.ORDERED_NODESET;
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            return new DocumentOrderIterator(getBaseExpression().iterate(context), GlobalOrderComparer.getInstance());
        }

        public override string getExpressionName()
        {
            return "docOrder";
        }
    }
}
