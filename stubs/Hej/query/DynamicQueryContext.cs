// Plain stand-in for the core engine's DynamicQueryContext: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.query
{
    /// <summary>The dynamic context for running a query: context item and external variable values.</summary>
    public class DynamicQueryContext
    {
        private readonly Configuration config;
        private Item contextItem;
        private readonly Dictionary<StructuredQName, Sequence> parameters = new Dictionary<StructuredQName, Sequence>();

        public DynamicQueryContext(Configuration config)
        {
            this.config = config;
        }

        public void setContextItem(Item item)
        {
            contextItem = item;
        }

        public void setParameter(StructuredQName name, Sequence value)
        {
            parameters[name] = value;
        }

        /// <summary>Give the controller the context item and the values of external variables.</summary>
        public void initializeController(Controller controller)
        {
            throw new NotSupportedException("initialising a controller for a query: needs the full engine, which this stand-in does not contain");
        }
    }
}
