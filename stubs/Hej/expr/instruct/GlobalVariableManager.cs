// Plain stand-in for the core engine's GlobalVariableManager interface: only the members that src/ uses.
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
    /// <summary>Stand-in for the holder of the global variables of a package, to which the optimizer
    /// adds variables it extracts from expressions.</summary>
    public interface GlobalVariableManager
    {
        void addGlobalVariable(GlobalVariable variable);
        GlobalVariable getEquivalentVariable(Expression select);
    }
}
