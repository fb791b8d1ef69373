// Plain stand-in for the core engine's XPathContext interface: only the members that src/ uses.
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Sequence = Saxon.Hej.om.Sequence;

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
