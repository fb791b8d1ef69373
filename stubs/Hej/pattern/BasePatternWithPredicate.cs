// Plain stand-in for the core engine's BasePatternWithPredicate: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.pattern
{
    /// <summary>A pattern made of a base pattern and a predicate, such as a[1]: the predicate is applied to the base pattern's items in their sequence.</summary>
    public class BasePatternWithPredicate : Pattern
    {
        private readonly Pattern basePattern;
        private readonly Expression predicate;

        public BasePatternWithPredicate(Pattern basePattern, Expression predicate)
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
