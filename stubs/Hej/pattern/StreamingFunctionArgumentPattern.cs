// Plain stand-in for the core engine's StreamingFunctionArgumentPattern: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.pattern
{
    /// <summary>The pattern that matches the nodes supplied in a streamed argument of a streamable stylesheet function.</summary>
    public class StreamingFunctionArgumentPattern : Pattern
    {
        private static readonly StreamingFunctionArgumentPattern THE_INSTANCE = new StreamingFunctionArgumentPattern();

        public static StreamingFunctionArgumentPattern getInstance()
        {
            return THE_INSTANCE;
        }

        public override bool matches(Item item, XPathContext context)
        {
            throw new NotSupportedException("matching a streamed function argument: needs the full engine, which this stand-in does not contain");
        }

        public override ItemType getItemType()
        {
            return AnyNodeTest.getInstance();
        }
    }
}
