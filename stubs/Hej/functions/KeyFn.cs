// Plain stand-in for the core engine's fn:key function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.trans;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>fn:key.</summary>
    public class KeyFn : SystemFunction
    {
        /// <summary>Make an expression that looks up a key in the given document.</summary>
        public static Expression internalKeyCall(KeyManager keyManager, KeyDefinitionSet keySet, string name, Expression value, Expression doc, RetainedStaticContext rsc)
        {
            throw new NotSupportedException("key lookup: needs the full engine, which this stand-in does not contain");
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:key(): needs the full engine, which this stand-in does not contain");
        }
    }
}
