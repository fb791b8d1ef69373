// Plain stand-in for the core engine's PatternThatSetsCurrent: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.expr.flwor;

namespace Saxon.Hej.pattern
{
    /// <summary>A wrapper around a pattern that uses current(): it binds current() to the item being matched.</summary>
    public class PatternThatSetsCurrent : Pattern
    {
        private readonly Pattern wrappedPattern;
        private readonly LocalVariableBinding binding;

        public LocalVariableBinding getCurrentBinding()
        {
            return binding;
        }

        public override bool matches(Item item, XPathContext context)
        {
            throw new NotSupportedException("binding current() while matching a pattern: needs the full engine, which this stand-in does not contain");
        }

        public override ItemType getItemType()
        {
            return wrappedPattern.getItemType();
        }
    }
}
