using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.pattern;
using Saxon.Hej.str;
using Saxon.Hej.value;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Saxon.Eej.ee.trans
{

    /**
    * A pattern optimizer for patterns of the form P[contains-token(@attribute,'literal')] or
    * P[tokenize(normalize-space(@attribute),' ')='x']. This handles the pattern if the
    * inner pattern P can be handled by the {@link GeneralPatternOptimizer}/
    */

    public class ContainsTokenPatternOptimizer : PatternOptimizer
    {

        private static readonly ContainsTokenPatternOptimizer THE_INSTANCE = new ContainsTokenPatternOptimizer();

        public static ContainsTokenPatternOptimizer getInstance()
        {
            return THE_INSTANCE;
        }

        /**
        * Ask whether a particular pattern is suitable for this kind of optimization
        *
        * @param pattern The pattern in question
        * @return true if the pattern is suitable for optimization
        */

        public override bool appliesTo(Pattern pattern)
        {
            // Only two-argument calls with a string-literal second argument under codepoint
            // collation are accepted, so process can use the codepoint collator and cast the
            // argument directly.
            if (pattern is PatternWithPredicate)
            {
                Expression predicate = ((PatternWithPredicate)pattern).getPredicate();
                if (predicate.isCallOn(typeof(ContainsToken)))
                {
                    SystemFunctionCall bcall = (SystemFunctionCall)predicate;
                    if (bcall.getArity() == 2 && bcall.getArg(1) is StringLiteral &&
                            predicate.getRetainedStaticContext().getDefaultCollationName().Equals(NamespaceConstant.CODEPOINT_COLLATION_URI))
                    {
                        // The literal must contain a space-delimited token such as " x ", with
                        // spaces on both sides. Otherwise the pattern is not optimized.
                        return Regex.IsMatch(((StringLiteral)bcall.getArg(1)).stringify(), " [^ ]+ ");
                    }
                }
            }
            return false;
        }

        /**
        * Process the expression
        *
        * @param rule            the pattern-matching rule for this pattern
        * @param pattern         the pattern
        * @param preconditions   the set of preconditions being constructed
        * @param characteristics the set of characteristics being constructed
        */
        public override void process(
                RuleEE rule,
                Pattern pattern,
                IDictionary<Precondition, IList<RuleEE>> preconditions,
                IDictionary<Characteristic, Characteristic> characteristics)
        {
            SystemFunctionCall predicate = (SystemFunctionCall)((PatternWithPredicate)pattern).getPredicate();
            // Currently the logic below assumes no spaces in the search token; but to be on the safe
            // side we trim the token where we see it.
            UnicodeString token = Whitespace.trim(((StringLiteral)predicate.getArg(1)).getString());
            // The characteristic is pooled so that rules testing the same operand share one
            // evaluation.
            TokenMatchOperand op1 = new TokenMatchOperand(predicate.getArg(0));
            op1 = (TokenMatchOperand)allocateCharacteristic(characteristics, op1);
            StringCollator collator = CodepointCollator.getInstance();
            // The precondition compares against the collation key of the trimmed token.
            AtomicMatchKey sortKey = collator.getCollationKey(token);
            Precondition.StringHashPrecondition pc = new Precondition.StringHashPrecondition(op1, sortKey, collator);
            addPrecondition(rule, preconditions, pc);
        }
    }

}
