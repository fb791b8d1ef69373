// Plain stand-in for the core engine's SlotManager class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.lib;
using Saxon.Hej.om;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for the map of local variable slots of a stack frame: one variable name per slot.</summary>
    public class SlotManager
    {
        private readonly List<StructuredQName> variableMap = new List<StructuredQName>();

        public SlotManager()
        {
        }

        /// <summary>A frame with n unnamed slots.</summary>
        public SlotManager(int n)
        {
            for (int i = 0; i < n; i++)
            {
                variableMap.Add(null);
            }
        }

        public int getNumberOfVariables()
        {
            return variableMap.Count;
        }

        public List<StructuredQName> getVariableMap()
        {
            return variableMap;
        }

        public int allocateSlotNumber(StructuredQName qName)
        {
            variableMap.Add(qName);
            return variableMap.Count - 1;
        }

        /// <summary>Writes the values of the stack frame to the logger (for diagnostics): nothing to show here.</summary>
        public virtual void showStackFrame(XPathContext context, Logger logger)
        {
        }
    }
}
