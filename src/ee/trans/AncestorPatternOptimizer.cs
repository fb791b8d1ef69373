using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.value;
using System.Collections.Generic;


namespace Saxon.Eej.ee.trans
{
    /**
    * A pattern optimizer for ancestor-qualified patterns, for example patterns of the form
    * {@code outer//inner} or {@code outer/inner}
    */

    public class AncestorPatternOptimizer : PatternOptimizer
    {

        private static readonly AncestorPatternOptimizer THE_INSTANCE = new AncestorPatternOptimizer();

        public static AncestorPatternOptimizer getInstance()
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
            // Only AncestorQualifiedPattern is accepted, because process casts the pattern to that
            // type.
            return pattern is AncestorQualifiedPattern;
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
            Pattern upper = ((AncestorQualifiedPattern)pattern).getUpperPattern();
            bool isParent = ((AncestorQualifiedPattern)pattern).getUpwardsAxis() == AxisInfo.PARENT;
            // The upper pattern becomes a shared boolean precondition. allocateCharacteristic
            // returns the already-pooled equal instance, if there is one, so each is evaluated
            // once.
            Characteristic op1 = new AncestorCharacteristic(upper, isParent);
            Precondition.BooleanPrecondition pc =
                    new Precondition.BooleanPrecondition((AncestorCharacteristic)allocateCharacteristic(characteristics, op1));
            addPrecondition(rule, preconditions, pc);
            Pattern lower = ((AncestorQualifiedPattern)pattern).getBasePattern();
            // The base (lower) pattern is then handled by the general optimizer for the same rule.
            GeneralPatternOptimizer.getInstance().process(rule, lower, preconditions, characteristics);
        }
    }

}
