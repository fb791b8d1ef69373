// Plain stand-in for the core engine's InstanceOfExpression class: only the members that src/ uses.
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
    /// <summary>Stand-in for an "instance of" test: the operand and the required item type and cardinality.</summary>
    public class InstanceOfExpression : UnaryExpression
    {
        private readonly ItemType targetType;
        private readonly int targetCardinality;

        public InstanceOfExpression(Expression source, SequenceType target) : base(source)
        {
            targetType = target.getPrimaryType();
            targetCardinality = target.getCardinality();
        }

        public ItemType getRequiredItemType()
        {
            return targetType;
        }

        public int getRequiredCardinality()
        {
            return targetCardinality;
        }

        protected internal override int computeCardinality()
        {
            return StaticProperty.EXACTLY_ONE;
        }

        public override ItemType getItemType()
        {
            return BuiltInAtomicType.BOOLEAN;
        }
    }
}
