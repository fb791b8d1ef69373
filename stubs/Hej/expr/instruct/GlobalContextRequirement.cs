// Plain stand-in for the core engine's GlobalContextRequirement class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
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

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for what a stylesheet or query requires of the global context item.</summary>
    public class GlobalContextRequirement
    {
        private ItemType requiredItemType = AnyItemType.getInstance();
        private bool mayBeOmitted = true;

        public ItemType getRequiredItemType()
        {
            return requiredItemType;
        }

        public void export(ExpressionPresenter @out)
        {
            throw new NotSupportedException("GlobalContextRequirement.export: needs the full engine, which this stand-in does not contain");
        }
    }
}
