// Plain stand-in for the core engine's fn:min and fn:max functions: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>Base of fn:min and fn:max.</summary>
    public abstract class Minimax : CollatingFunctionFree
    {
        private bool ignoreNaN = false;

        /// <summary>Whether NaN values are left out of the comparison.</summary>
        public bool isIgnoreNaN()
        {
            return ignoreNaN;
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:min() / fn:max(): needs the full engine, which this stand-in does not contain");
        }

        public class Max : Minimax
        {
        }
    }
}
