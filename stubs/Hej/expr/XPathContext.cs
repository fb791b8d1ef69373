// Plain stand-in for the core engine's XPathContext interface: only the members that src/ uses.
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
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the dynamic evaluation context.</summary>
    public interface XPathContext
    {
        Configuration getConfiguration();
        Controller getController();
        NamePool getNamePool();
        int getImplicitTimezone();
        Item getContextItem();
        FocusIterator getCurrentIterator();
        void setCurrentIterator(FocusIterator iter);
        FocusIterator trackFocus(SequenceIterator iter);
        XPathContextMajor newContext();
        XPathContextMinor newMinorContext();
        XPathContextMajor newCleanContext();
        StackFrame getStackFrame();
        void setLocalVariable(int slotNumber, Sequence value);
        ParameterSet getLocalParameters();
        ParameterSet getTunnelParameters();
        GroupIterator getCurrentGroupIterator();
        Component.M getCurrentMode();
        ErrorReporter getErrorReporter();
        JJ_ResourceResolver getResourceResolver();
    }
}
