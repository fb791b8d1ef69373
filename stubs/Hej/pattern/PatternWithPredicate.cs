// Plain stand-in for the core engine's PatternWithPredicate: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.pattern
{
    /// <summary>A pattern P[E]: an item matches when it matches P and E is true with it as context item.</summary>
    public class PatternWithPredicate : Pattern
    {
        private readonly Pattern basePattern;
        private readonly Expression predicate;

        public PatternWithPredicate(Pattern basePattern, Expression predicate)
        {
            this.basePattern = basePattern;
            this.predicate = predicate;
        }

        public Pattern getBasePattern()
        {
            return basePattern;
        }

        public Expression getPredicate()
        {
            return predicate;
        }

        public override bool matches(Item item, XPathContext context)
        {
            throw new NotSupportedException("evaluating a pattern predicate: needs the full engine, which this stand-in does not contain");
        }

        public override bool isMotionless()
        {
            throw new NotSupportedException("streamability of a pattern predicate: needs the full engine, which this stand-in does not contain");
        }

        public override ItemType getItemType()
        {
            return basePattern.getItemType();
        }
    }
}
