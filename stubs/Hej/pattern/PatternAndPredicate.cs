// Plain stand-in: the shared part of the core engine's BasePatternWithPredicate and PatternWithPredicate.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.pattern
{
    /// <summary>Shared part of BasePatternWithPredicate and PatternWithPredicate: a base pattern and a predicate.</summary>
    public abstract class PatternAndPredicate : Pattern
    {
        private readonly Pattern basePattern;
        private readonly Expression predicate;

        protected PatternAndPredicate(Pattern basePattern, Expression predicate)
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

        /// <summary>
        /// Saxon's BasePatternWithPredicate and PatternWithPredicate evaluate the predicate here,
        /// but this stub throws for both.
        /// </summary>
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
