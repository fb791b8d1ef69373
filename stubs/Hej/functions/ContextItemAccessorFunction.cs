// Plain stand-in for the core engine's function that reads the context item: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>A zero-argument function that applies its one-argument namesake to the context item.</summary>
    public class ContextItemAccessorFunction : SystemFunction
    {
        /// <summary>The equivalent call of the one-argument form with the context item as its argument.</summary>
        public Expression makeContextItemExplicit()
        {
            throw new NotSupportedException("binding the one-argument form of " + getFunctionName().getDisplayName() + ": needs the full engine, which this stand-in does not contain");
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException(getFunctionName().getDisplayName() + "#0: needs the full engine, which this stand-in does not contain");
        }
    }
}
