// Plain stand-in for the core engine's XPathContextMajor class: only the members that src/ uses.
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.sort;
using Saxon.Hej.trans;
using Sequence = Saxon.Hej.om.Sequence;
using Saxon.Hej.trans.rules;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a dynamic context that also holds the current mode, template rule,
    /// component, parameters and the other state that changes only at a major boundary.</summary>
    public class XPathContextMajor : XPathContextMinor
    {
        /// <summary>Stand-in for the manager of the child threads of a multi-threaded instruction.</summary>
        public abstract class ThreadManager
        {
            public abstract void waitForChildThreads();
        }

        private ParameterSet localParameters;
        private ParameterSet tunnelParameters;
        private Component.M currentMode;
        private Rule currentTemplate;
        private Component currentComponent;
        private GroupIterator currentGroupIterator;
        private GroupIterator currentMergeGroupIterator;
        private XPathException currentException;
        private ContextOriginator origin;
        private int temporaryOutputState;

        public XPathContextMajor(Controller controller)
        {
            this.controller = controller;
        }

        internal void copyMajorState(XPathContextMajor c)
        {
            if (c != null)
            {
                localParameters = c.localParameters;
                tunnelParameters = c.tunnelParameters;
                currentMode = c.currentMode;
                currentTemplate = c.currentTemplate;
                currentComponent = c.currentComponent;
                currentGroupIterator = c.currentGroupIterator;
                currentMergeGroupIterator = c.currentMergeGroupIterator;
                currentException = c.currentException;
                temporaryOutputState = c.temporaryOutputState;
            }
            caller = c;
        }

        public override ParameterSet getLocalParameters()
        {
            return localParameters;
        }

        public void setLocalParameters(ParameterSet localParameters)
        {
            this.localParameters = localParameters;
        }

        public override ParameterSet getTunnelParameters()
        {
            return tunnelParameters;
        }

        public void setTunnelParameters(ParameterSet tunnelParameters)
        {
            this.tunnelParameters = tunnelParameters;
        }

        public override Component.M getCurrentMode()
        {
            return currentMode;
        }

        public void setCurrentMode(Component.M mode)
        {
            currentMode = mode;
        }

        public Rule getCurrentTemplateRule()
        {
            return currentTemplate;
        }

        public void setCurrentTemplateRule(Rule rule)
        {
            currentTemplate = rule;
        }

        public void setCurrentComponent(Component component)
        {
            currentComponent = component;
        }

        public override GroupIterator getCurrentGroupIterator()
        {
            return currentGroupIterator;
        }

        public void setCurrentMergeGroupIterator(GroupIterator iterator)
        {
            currentMergeGroupIterator = iterator;
        }

        public void setCurrentException(XPathException exception)
        {
            currentException = exception;
        }

        public void setOrigin(ContextOriginator origin)
        {
            this.origin = origin;
        }

        public void setTemporaryOutputState(int state)
        {
            temporaryOutputState = state;
        }

        public void openStackFrame(SlotManager map)
        {
            int n = map.getNumberOfVariables();
            stackFrame = new StackFrame(map, new Sequence[n]);
        }

        public void setStackFrame(SlotManager map, Sequence[] variables)
        {
            stackFrame = new StackFrame(map, variables);
        }
    }
}
