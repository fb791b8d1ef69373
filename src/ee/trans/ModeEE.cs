using System.Collections.Generic;
using Saxon.Eej.ee.optim;
using Saxon.Eej.ee.stream;
using Saxon.Eej.trans;
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Impl.Helpers;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.ee.trans; 


public class ModeEE : ModePE

{


    /// <summary>
    /// Attached to a rule chain once optimization pays off; holds the retained preconditions and
    /// the distinct characteristics with their slot numbers.
    /// </summary>
    public class RuleChainOptimizationData
    {
        public IDictionary<Precondition, IList<RuleEE>> preconditions;
        public ISet<Characteristic> characteristics;
    }

    public ModeEE(StructuredQName modeName, CompilerInfo compilerInfo) : base(modeName)
    {
        init();
    }

    private void init()
    {
    }

    protected internal override void exportUseAccumulators(ExpressionPresenter presenter)
    {
        ISet<Accumulator> accessors = getAccumulators();
        // Nothing is emitted when there are no accumulators, so the attribute is absent rather
        // than empty.
        if (accessors != null && accessors.Count != 0)
        {
            Saxon.Ejava.lang.StringBuilder accs = new Saxon.Ejava.lang.StringBuilder(256);
            foreach (Accumulator acc in accessors)
            {
                string eqName = acc.getAccumulatorName().getEQName();
                // Separates names with single spaces, for example "a b c", with no leading space.
                if (accs.length() != 0)
                {
                    accs.append(" ");
                }

                accs.append(eqName);
            }

            presenter.emitAttribute("useAcc", accs.ToString());
        }
    }

    public override Rule makeRule(Pattern pattern, RuleTarget action, int precedence, int minImportPrecedence, double priority, int sequence, int part)
    {
        return new RuleEE(pattern, action, precedence, minImportPrecedence, priority, sequence, part);
    }

    protected internal override PreconditionMatcher makeRuleSearchState(RuleChain chain, XPathContext context)
    {
        return new PreconditionMatcher(chain, context);
    }

    public RuleChain getNamedNodeChain(NodeInfo node, XPathContext context)
    {
        // The fingerprint lookup returns directly, even if the map holds no chain for that name;
        // the name-based lookup below is used only for nodes without a fingerprint.
        if (node.hasFingerprint())
        {
            switch (node.getNodeKind())
            {
                case Type.ELEMENT: return namedElementRuleChains.get(node.getFingerprint());
                case Type.ATTRIBUTE: return namedAttributeRuleChains.get(node.getFingerprint());
            }
        }
        // Nodes other than elements and attributes have no named chains.
        int kind = node.getNodeKind();
        switch (kind)
        {
            case Type.ELEMENT:
            case Type.ATTRIBUTE:
                return getNamedRuleChain(context, node.getNodeKind(), node.getURI(), node.getLocalPart());
            default:
                return null;
        }
    }
    
    public RuleChain getUnnamedNodeChain(NodeInfo node)
    {
        switch (node.getNodeKind())
        {
            case Type.DOCUMENT:
                return documentRuleChain;
            case Type.ELEMENT:
                return unnamedElementRuleChain;
            case Type.ATTRIBUTE:
                return unnamedAttributeRuleChain;
            case Type.TEXT:
                return textRuleChain;
            case Type.COMMENT:
                return commentRuleChain;
            case Type.PROCESSING_INSTRUCTION:
                return processingInstructionRuleChain;
            case Type.NAMESPACE:
                return namespaceRuleChain;
            default:
                // Every node kind must map to a chain; any other value means an inconsistent node.
                throw new AssertionError("Unknown node kind");
        }
    }
    protected internal override bool ruleMatches(Rule r, Item item, XPathContextMajor context, RuleSearchState ruleSearchState) {
        // Rules that always match skip both checks; otherwise the cheap bitmap preconditions are
        // tested first so the full pattern match runs only when they pass.
        return r.isAlwaysMatches() || ((RuleEE)r).checkPreconditions((PreconditionMatcher)ruleSearchState) && r.matches(item, context);
    }

    /// <summary>
    /// Used for reloaded packages: every template rule must be grounded and non-roaming, otherwise
    /// loading fails with all the collected reasons in the message.
    /// </summary>
    public override void computeStreamability()
    {
        processRules(r =>
        {
            TemplateRuleEE tr = ((TemplateRuleEE)r.getAction());
            IList<string> reasons = new List<string>();
            PostureAndSweep pas = Streamability.getStreamability(tr.getBody(), ContextItemStaticInfoEE.DEFAULT, reasons);
            if (pas.getSweep() == Sweep.FREE_RANGING || pas.getPosture() == Posture.ROAMING) {
                Saxon.Ejava.lang.StringBuilder message = new Saxon.Ejava.lang.StringBuilder(
                        "Stylesheet packaging problem: reloaded template with match = " +
                                tr.getMatchPattern().toShortString() + " is not streamable. ");
                foreach (string reason in reasons) {
                    message.append(reason).append(". ");
                }
                throw new Saxon.Hej.trans.XPathException(message.ToString());
            }
        });
    }

    /// <summary>
    /// First pass validates streamability and clears the mode's streamable flag if any rule is not
    /// declared streamable; the second pass therefore runs only when all rules qualify.
    /// </summary>
    public override void invertStreamableTemplates()
    {
        if (isDeclaredStreamable())
        {
            processRules(r =>
            {
                TemplateRuleEE tr = ((TemplateRuleEE)r.getAction());
                if (tr.getBody() != null) {
                    // Only templates whose posture and sweep are not yet known are re-analysed.
                    if (Streamability.getPostureAndSweepIfKnown(tr.getBody()) == null) {
                        if (!tr.isActuallyStreamable(new List<string>())) {
                            throw new Saxon.Hej.trans.XPathException(
                                        "Template rule is not streamable", "XTSE3430", tr);
                        }
                    }
                    if (!tr.isDeclaredStreamable()) {
                        setStreamable(false);
                    }
                }
            });
        }

        // Rechecked because the first pass may have cleared the flag.
        if (isDeclaredStreamable())
        {
            processRules(r =>
            {
                TemplateRuleEE tr = ((TemplateRuleEE)r.getAction());
                // Only consuming bodies are inverted; motionless or absent bodies are left as they
                // are.
                if (tr.getBody() != null &&
                        Streamability.getSweep(tr.getBody()) == Sweep.CONSUMING) {
                    tr.makeInversion();
                }
            });
        }
    }
    
    /// <summary>
    /// Every chain kind is visited, including generic, atomic value and function item chains, not
    /// only node chains.
    /// </summary>
    public override void optimizeRules()
    {
        optimizeRuleChain(documentRuleChain);
        optimizeRuleChain(unnamedElementRuleChain);
        foreach (RuleChain c in namedElementRuleChains.valueSet())
        {
            optimizeRuleChain(c);
        }
        optimizeRuleChain(unnamedAttributeRuleChain);
        foreach (RuleChain c in namedAttributeRuleChains.valueSet())
        {
            optimizeRuleChain(c);
        }
        optimizeRuleChain(textRuleChain);
        optimizeRuleChain(commentRuleChain);
        optimizeRuleChain(processingInstructionRuleChain);
        optimizeRuleChain(namespaceRuleChain);
        optimizeRuleChain(genericRuleChain);
        optimizeRuleChain(atomicValueRuleChain);
        optimizeRuleChain(functionItemRuleChain);
    }
    /**
     * Optimize a rule chain
     * @param chain the chain to be optimized
     */

    public void optimizeRuleChain(RuleChain chain)
    {
        // Chains shorter than 10 rules are matched directly; the precondition bitmap would cost
        // more than it saves.
        if (chain.getLength() >= 10)
        {
            // Only bother if the chain is sufficiently long

            // Find candidate preconditions and numeric preconditions

            IDictionary<Precondition, IList<RuleEE>> preconditions = new Dictionary<Precondition, IList<RuleEE>>();
            IDictionary<Characteristic, Characteristic> characteristics = new Dictionary<Characteristic, Characteristic>();
            for (Rule r = chain.head(); r != null; r = r.getNext())
            {
                computeCandidatePreconditions((RuleEE)r, preconditions, characteristics);
            }

            // Omit candidate preconditions that are rare or are very common (they make
            // no distinguishing power). A condition that is very common or very uncommon
            // only cost time to evaluate, it will never rule out a rule from consideration

            preconditions = filterPreconditions(chain, preconditions);

            // Optimization data is stored only if more than 4 preconditions or more than 4
            // characteristics remain; otherwise the chain is left without it.
            if (preconditions.Count > 4 || characteristics.Count > 4)
            {
                // Compute a bit position for these preconditions in the bitmap, and
                // mark each rule with their bit position where they are used.
                // Also assign a fixed slot number for each characteristic. The slot number must be
                // the same for all occurrences of the characteristic.

                allocatePreconditionSlots(preconditions);
                // Characteristic slots are numbered independently of precondition bit positions,
                // both starting at 0.
                allocateCharacteristicSlots(characteristics);

                // Record the optimization data on the rule chain

                RuleChainOptimizationData data = new RuleChainOptimizationData();
                data.preconditions = preconditions;
                // Only the keys are kept; the map was needed just to deduplicate equal
                // characteristics.
                data.characteristics = MapUtils.KeySet(characteristics);
                chain.optimizationData = (data);
            }
        }
    }


    private void computeCandidatePreconditions(RuleEE rule, 
                                               IDictionary<Precondition, IList<RuleEE>> preconditions, 
                                               IDictionary<Characteristic, Characteristic> characteristics)
    {
        Pattern p = rule.getPattern();
        GeneralPatternOptimizer.getInstance().process(rule, p, preconditions, characteristics);
    }

    private IDictionary<Precondition, IList<RuleEE>> filterPreconditions(RuleChain chain, 
                                                                         IDictionary<Precondition, IList<RuleEE>> candidates)
    {
        IDictionary<Precondition, IList<RuleEE>> v = new Dictionary<Precondition, IList<RuleEE>>();
        int chainLength = chain.getLength();
        foreach (KeyValuePair<Precondition, IList<RuleEE>> entry in candidates)
        {
            int occurrences = entry.Value.Count;
            // For a chain of 20 rules, a precondition is kept only if it occurs in 3 to 17 rules
            // inclusive.
            if (occurrences < 3 || occurrences > chainLength - 3)
            {
                // Filter any preconditions that have very few occurrences (because they
                // offer no saving), or are very common (because they have little discriminatory value)
            }
            else
            {
                // Allocate a bit position in the bitmap for the remaining preconditions

                MapUtils.Put(v, entry.Key, entry.Value);
            }
        }
        return v;
    }

    /// <summary>
    /// Bit positions follow dictionary enumeration order, 0, 1, 2 and so on, and each rule using a
    /// precondition is told about it so it can test that bit.
    /// </summary>
    private void allocatePreconditionSlots(IDictionary<Precondition, IList<RuleEE>> conditions)
    {
        int bp = 0;
        foreach (KeyValuePair<Precondition, IList<RuleEE>> entry in conditions)
        {
            entry.Key.setSlotNumber(bp++);
            foreach (RuleEE r in entry.Value)
            {
                r.addPrecondition(entry.Key);
            }
        }
    }

    private void allocateCharacteristicSlots(IDictionary<Characteristic, Characteristic> characteristics)
    {
        int cs = 0;
        foreach (Characteristic c in MapUtils.KeySet(characteristics))
        {
            c.setSlotNumber(cs++);
        }
    }

    /**
     * Method used while debugging: list the entries on a rule chain
     * @param chain the rule chain (may be null)
     * @return the list of rules
     */

    public static IList<Rule> listRules(RuleChain chain)
    {
        // A null chain yields an empty list.
        Rule rule = (chain == null ? null : chain.head());
        IList<Rule> list = new List<Rule>();
        while (rule != null)
        {
            list.Add(rule);
            rule = rule.getNext();
        }
        return list;
    }

    /**
     * Merge two rule chains to form a single list in the correct precedence/priority order
     *
     * @param r1 the first rule chain
     * @param r2 the second rule chain
     * @return the result of merging the two chains
     */
    public static IList<Rule> orderRules(IList<Rule> r1,
                                         IList<Rule> r2)
    {
        // This algorithm is O(N) where N is the aggregate length of the rule chains.
        List<Rule> a = new List<Rule>();
        IEnumerator<Rule> r1Ite = r1.GetEnumerator();
        IEnumerator<Rule> r2Ite = r2.GetEnumerator();
        Rule first = r1Ite.MoveNext() ? r1Ite.Current : null;
        Rule second = r2Ite.MoveNext() ? r2Ite.Current : null;
        while (first != null || second != null)
        {
            if (useFirst(first, second))
            {
                a.Add(first);
                first = r1Ite.MoveNext() ? r1Ite.Current : null;
            }
            else
            {
                a.Add(second);
                second = r2Ite.MoveNext() ? r2Ite.Current : null;
            }
        }
        return a;
    }

    /**
     * Decide which of two rule chains to use first when merging them. The one with higher
     * precedence/priority comes first
     * @param chain1 the first rule chain
     * @param chain2 the second rule chain
     * @return true if chain 1 goes first
     */

    protected internal static bool useFirst(Rule chain1, Rule chain2)
    {
        // A null rule means that chain is exhausted, so the other is taken.
        if (chain1 == null)
        {
            return false;
        }
        if (chain2 == null)
        {
            return true;
        }
        int prec = chain1.compareRank(chain2);
        if (prec > 0)
        {
            return true;
        }
        else if (prec == 0)
        {
            // On equal rank the later-declared rule comes first; ties in sequence favour the first
            // chain.
            return chain1.getSequence() >= chain2.getSequence();
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Same merge as the list overload, walking the linked chains directly; neither chain may be
    /// null, though either may be empty.
    /// </summary>
    public static IList<Rule> orderRules(RuleChain chain1, RuleChain chain2)
    {
        List<Rule> a = new List<Rule>();
        Rule first = chain1.head();
        Rule second = chain2.head();
        while (first != null || second != null)
        {
            if (useFirst(first, second))
            {
                a.Add(first);
                first = first.getNext();
            }
            else
            {
                a.Add(second);
                second = second.getNext();
            }
        }
        return a;
    }

    /**
     * Diagnostic output showing all the template rules in this Mode
     * @param out the destination for the diagnostics
     */
    override public void explainTemplateRules(ExpressionPresenter @out) {
        base.explainTemplateRules(@out);
    }
    /// <summary>
    /// Returns an empty string for kinds with no node test, such as atomic values.
    /// </summary>
    public static string typeName(int type)
    {
        switch (type)
        {
            case Type.DOCUMENT:
                return "document-node()";
            case Type.ELEMENT:
                return "element()";
            case Type.ATTRIBUTE:
                return "attribute()";
            case Type.TEXT:
                return "text()";
            case Type.COMMENT:
                return "comment()";
            case Type.PROCESSING_INSTRUCTION:
                return "processing-instruction()";
            case Type.NAMESPACE:
                return "namespace-node()";
            default:
                return "";
        }
    }

    /** Diagnostic alert for display during debugging
     * @param item the item being matched
     *   @param r1 the rule already matched
     * @param r2 the rule now matched
     * @param c the context
     */
    protected internal override void reportAmbiguity(Item item, Rule r1, Rule r2, XPathContext c) {
        base.reportAmbiguity(item, r1, r2, c);
    }

}
