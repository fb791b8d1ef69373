using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.pattern;
using Saxon.Hej.type;
using Saxon.Hej.value;
using System.Collections.Generic;


namespace Saxon.Eej.ee.trans
{
    public class EqualityPatternOptimizer : PatternOptimizer
    {

        private static readonly EqualityPatternOptimizer THE_INSTANCE = new EqualityPatternOptimizer();

        public static EqualityPatternOptimizer getInstance()
        {
            return THE_INSTANCE;
        }

        /**
         * Ask whether a particular pattern is suitable for this kind of optimization
         *
         * @param pattern the pattern in question
         * @return true if the pattern is suitable for optimization
         */

        public override bool appliesTo(Pattern pattern)
        {
            if (pattern is PatternWithPredicate)
            {
                Expression predicate = ((PatternWithPredicate)pattern).getPredicate();
                if (predicate is ComparisonExpression)
                {
                    // Only '=' or 'eq' with a string literal on the right-hand side qualifies,
                    // because process casts that operand to StringLiteral.
                    if (predicate is GeneralComparison &&
                            ((ComparisonExpression)predicate).getRhsExpression() is StringLiteral &&
                            ((GeneralComparison)predicate).getSingletonOperator() == Token.FEQ)
                    {
                        return true;
                    }
                    else if (predicate is ValueComparison &&
                            ((ComparisonExpression)predicate).getRhsExpression() is StringLiteral &&
                            ((ValueComparison)predicate).getSingletonOperator() == Token.FEQ)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /**
         * Process the expression
         *
         * @param rule the pattern-matching rule for this pattern
         * @param pattern the pattern
         * @param preconditions the set of preconditions being constructed
         * @param characteristics the set of characteristics being constructed
         */
        public override void process(
                RuleEE rule,
                Pattern pattern,
                IDictionary<Precondition, IList<RuleEE>> preconditions,
                IDictionary<Characteristic, Characteristic> characteristics)
        {
            Expression predicate = ((PatternWithPredicate)pattern).getPredicate();

            Expression lhs = ((ComparisonExpression)predicate).getLhsExpression();
            // The operand and the key both use the comparison's own collator, so hash values agree
            // with how the comparison would judge equality.
            StringCollator collator = ((ComparisonExpression)predicate).getAtomicComparer().getCollator();
            Characteristic op1 = new GeneralComparisonOperand(collator, lhs);
            op1 = allocateCharacteristic(characteristics, op1);
            AtomicMatchKey sortKey = collator.getCollationKey(((StringLiteral)((ComparisonExpression)predicate).getRhsExpression()).getString());
            Precondition.StringHashPrecondition pc = new Precondition.StringHashPrecondition((GeneralComparisonOperand)op1, sortKey, collator);
            addPrecondition(rule, preconditions, pc);

            // Only predicates over a base pattern pass a lower pattern on to the general
            // optimizer. Other PatternWithPredicate forms add just the equality precondition.
            if (pattern is BasePatternWithPredicate)
            {
                Pattern lower = ((BasePatternWithPredicate)pattern).getBasePattern();
                // Temporarily no optimisation of the lower pattern ...
                GeneralPatternOptimizer.getInstance().process(rule, lower, preconditions, characteristics);
            }
        }
    }

}
