// Plain stand-in for the core engine's XPathContextMinor class: only the members that src/ uses.
using System;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a dynamic context that holds the focus and the local variables; the
    /// other state is taken from the major context it was made from.</summary>
    public class XPathContextMinor : XPathContext
    {
        protected Controller controller;
        protected FocusIterator currentIterator;
        protected StackFrame stackFrame = StackFrame.EMPTY;
        protected XPathContextMajor caller;

        public virtual Configuration getConfiguration()
        {
            return controller == null ? null : controller.getConfiguration();
        }

        public Controller getController()
        {
            return controller;
        }

        public NamePool getNamePool()
        {
            Configuration config = getConfiguration();
            return config == null ? null : config.getNamePool();
        }

        public int getImplicitTimezone()
        {
            // This stub reads the machine's local UTC offset at every call, so the result can
            // change partway through an evaluation. Saxon instead asks the controller for its
            // implicit timezone, which stays the same for the whole run.
            return (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes;
        }

        public Item getContextItem()
        {
            return currentIterator == null ? null : currentIterator.current();
        }

        public FocusIterator getCurrentIterator()
        {
            return currentIterator;
        }

        public void setCurrentIterator(FocusIterator iter)
        {
            currentIterator = iter;
        }

        public FocusIterator trackFocus(SequenceIterator iter)
        {
            FocusIterator f = iter as FocusIterator ?? new FocusTrackingIterator(iter);
            currentIterator = f;
            return f;
        }

        public XPathContextMajor newContext()
        {
            XPathContextMajor c = new XPathContextMajor(controller);
            c.currentIterator = currentIterator;
            c.stackFrame = stackFrame;
            c.copyMajorState(this as XPathContextMajor ?? caller);
            return c;
        }

        public XPathContextMinor newMinorContext()
        {
            XPathContextMinor c = new XPathContextMinor();
            c.controller = controller;
            c.currentIterator = currentIterator;
            c.stackFrame = stackFrame;
            c.caller = this as XPathContextMajor ?? caller;
            return c;
        }

        public XPathContextMajor newCleanContext()
        {
            return new XPathContextMajor(controller);
        }

        public StackFrame getStackFrame()
        {
            return stackFrame;
        }

        public void setLocalVariable(int slotNumber, Sequence value)
        {
            stackFrame.getStackFrameValues()[slotNumber] = value;
        }

        public virtual ParameterSet getLocalParameters()
        {
            return caller == null ? null : caller.getLocalParameters();
        }

        public virtual ParameterSet getTunnelParameters()
        {
            return caller == null ? null : caller.getTunnelParameters();
        }

        public virtual GroupIterator getCurrentGroupIterator()
        {
            return caller == null ? null : caller.getCurrentGroupIterator();
        }

        public virtual Component.M getCurrentMode()
        {
            return caller == null ? null : caller.getCurrentMode();
        }

        public virtual ErrorReporter getErrorReporter()
        {
            return controller == null ? null : controller.getErrorReporter();
        }

        public virtual JJ_ResourceResolver getResourceResolver()
        {
            Configuration config = getConfiguration();
            return config == null ? null : config.getResourceResolver();
        }
    }
}
