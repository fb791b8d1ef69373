/*
 * Turns a predicate pattern into a numeric-comparison precondition on the rule, when its predicate
 * compares an expression with an integer constant using the FEQ operator. It then passes the base
 * pattern back through GeneralPatternOptimizer, so conditions on that pattern can be recorded as
 * well.
 */
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.trans;

public class IntEqualityPatternOptimizer : PatternOptimizer {
    private static readonly IntEqualityPatternOptimizer THE_INSTANCE = new IntEqualityPatternOptimizer();

    public static IntEqualityPatternOptimizer getInstance() {
        return THE_INSTANCE;
    }

    public override bool appliesTo(Pattern pattern) {
        return pattern is PatternWithPredicate && ((PatternWithPredicate)pattern).getPredicate() is CompareToIntegerConstant
            && ((CompareToIntegerConstant)((PatternWithPredicate)pattern).getPredicate()).getSingletonOperator() == Token.FEQ;
    }

    public override void process(RuleEE rule, Pattern pattern, System.Collections.Generic.IDictionary<Precondition, System.Collections.Generic.IList<RuleEE>> preconditions, System.Collections.Generic.IDictionary<Characteristic, Characteristic> characteristics) {
        Expression predicate = ((PatternWithPredicate)pattern).getPredicate();
        NumericComparisonOperand lhs = new NumericComparisonOperand(((CompareToIntegerConstant)predicate).getLhsExpression());
        // Operands are equal when their expressions are equal under isEqual, so the same
        // expression used in several rules can map to one entry in the characteristics map.
        lhs = (NumericComparisonOperand)allocateCharacteristic(characteristics, lhs);
        long rhs = ((CompareToIntegerConstant)predicate).getComparand();
        // For example, a predicate comparing some expression with 3 gives a precondition pairing
        // this operand with the value 3.
        Precondition.NumericComparisonPrecondition condition = new Precondition.NumericComparisonPrecondition(lhs, rhs);
        addPrecondition(rule, preconditions, condition);
        if (pattern is Saxon.Hej.pattern.BasePatternWithPredicate) {
            Pattern basePattern = ((Saxon.Hej.pattern.BasePatternWithPredicate)pattern).getBasePattern();
            GeneralPatternOptimizer.getInstance().process(rule, basePattern, preconditions, characteristics);
        }
    }
}
