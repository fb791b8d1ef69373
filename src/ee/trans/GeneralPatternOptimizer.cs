/*
 * Dispatches each rule pattern to the first optimizer in a fixed list that accepts it. That
 * optimizer records preconditions and characteristics for the rule in the maps the caller passes
 * in. The static constructor fills the list once, and every caller shares it.
 */
using Saxon.Hej.expr;
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.trans;

public class GeneralPatternOptimizer : PatternOptimizer {
    private static readonly System.Collections.Generic.IList<PatternOptimizer> patternOptimizers = new System.Collections.Generic.List<PatternOptimizer>();

    /// <summary>
    /// The order of these calls is the priority order, because process stops at the first optimizer
    /// whose appliesTo returns true.
    /// </summary>
    static GeneralPatternOptimizer() {
        patternOptimizers.Add(EqualityPatternOptimizer.getInstance());
        patternOptimizers.Add(ContainsTokenPatternOptimizer.getInstance());
        patternOptimizers.Add(IntEqualityPatternOptimizer.getInstance());
        patternOptimizers.Add(AncestorPatternOptimizer.getInstance());
    }

    private static readonly GeneralPatternOptimizer THE_INSTANCE = new GeneralPatternOptimizer();

    public static GeneralPatternOptimizer getInstance() {
        return THE_INSTANCE;
    }

    public override bool appliesTo(Pattern pattern) {
        return true;
    }

    public override void process(RuleEE rule, Pattern pattern, System.Collections.Generic.IDictionary<Precondition, System.Collections.Generic.IList<RuleEE>> preconditions, System.Collections.Generic.IDictionary<Characteristic, Characteristic> characteristics) {
        foreach (PatternOptimizer optimizer in patternOptimizers) {
            if (optimizer.appliesTo(pattern)) {
                optimizer.process(rule, pattern, preconditions, characteristics);
                // Only one optimizer handles a given pattern, and if none of them applies, nothing
                // is recorded.
                break;
            }
        }
    }
}
