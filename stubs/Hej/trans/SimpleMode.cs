// Plain stand-in for the core engine's SimpleMode: only the members that src/ calls.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trace;
using Saxon.Hej.trans.rules;
using Saxon.Hej.z;

namespace Saxon.Hej.trans
{
    /// <summary>
    /// A mode holding its rules in chains indexed by node kind and name. Choosing rules,
    /// matching patterns and the built-in rules need the full engine.
    /// </summary>
    public class SimpleMode : Mode
    {
        protected internal RuleChain genericRuleChain = new RuleChain();
        protected internal RuleChain atomicValueRuleChain = new RuleChain();
        protected internal RuleChain functionItemRuleChain = new RuleChain();
        protected internal RuleChain documentRuleChain = new RuleChain();
        protected internal RuleChain textRuleChain = new RuleChain();
        protected internal RuleChain commentRuleChain = new RuleChain();
        protected internal RuleChain processingInstructionRuleChain = new RuleChain();
        protected internal RuleChain namespaceRuleChain = new RuleChain();
        protected internal RuleChain unnamedElementRuleChain = new RuleChain();
        protected internal RuleChain unnamedAttributeRuleChain = new RuleChain();
        protected internal IntHashMap<RuleChain> namedElementRuleChains = new IntHashMap<RuleChain>(32);
        protected internal IntHashMap<RuleChain> namedAttributeRuleChains = new IntHashMap<RuleChain>(8);

        public SimpleMode(StructuredQName modeName) : base(modeName)
        {
        }

        public override BuiltInRuleSet getBuiltInRuleSet()
        {
            throw new NotSupportedException("Built-in template rules: need the full engine, which this stand-in does not contain");
        }

        /// <summary>Makes a rule; the enterprise mode makes its own kind.</summary>
        public virtual Rule makeRule(Pattern pattern, RuleTarget action, int precedence, int minImportPrecedence,
                                     double priority, int sequence, int part)
        {
            return new Rule(pattern, action, precedence, minImportPrecedence, priority, sequence, part);
        }

        protected internal virtual RuleSearchState makeRuleSearchState(RuleChain chain, XPathContext context)
        {
            return new RuleSearchState();
        }

        protected internal virtual bool ruleMatches(Rule r, Item item, XPathContextMajor context, RuleSearchState ruleSearchState)
        {
            return r.matches(item, context);
        }

        /// <summary>
        /// The chain for elements or attributes with the given name, found by name when the node has
        /// no fingerprint. addRule keeps every rule in the generic chain, so there is no named chain.
        /// </summary>
        protected internal RuleChain getNamedRuleChain(XPathContext context, int kind, string uri, string local)
        {
            return null;
        }

        /// <summary>Applies an action to every rule in every chain.</summary>
        public void processRules(Action<Rule> action)
        {
            foreach (RuleChain chain in allChains())
            {
                for (Rule r = chain.head(); r != null; r = r.getNext())
                {
                    action(r);
                }
            }
        }

        private IEnumerable<RuleChain> allChains()
        {
            yield return documentRuleChain;
            yield return unnamedElementRuleChain;
            foreach (RuleChain c in namedElementRuleChains.valueSet())
            {
                yield return c;
            }
            yield return unnamedAttributeRuleChain;
            foreach (RuleChain c in namedAttributeRuleChains.valueSet())
            {
                yield return c;
            }
            yield return textRuleChain;
            yield return commentRuleChain;
            yield return processingInstructionRuleChain;
            yield return namespaceRuleChain;
            yield return genericRuleChain;
            yield return atomicValueRuleChain;
            yield return functionItemRuleChain;
        }

        /// <summary>
        /// Adds a rule for a pattern. This stand-in keeps all rules in the generic chain, ordered
        /// so that higher precedence, then higher priority, then later declaration comes first.
        /// </summary>
        public void addRule(Pattern pattern, Rule newRule)
        {
            Rule prev = null;
            Rule r = genericRuleChain.head();
            while (r != null && compare(r, newRule) >= 0)
            {
                prev = r;
                r = r.getNext();
            }
            newRule.setNext(r);
            if (prev == null)
            {
                genericRuleChain.setHead(newRule);
            }
            else
            {
                prev.setNext(newRule);
            }
        }

        private static int compare(Rule a, Rule b)
        {
            int c = a.compareRank(b);
            return c != 0 ? c : a.getSequence().CompareTo(b.getSequence());
        }

        /// <summary>Numbers the rules so that rules with equal precedence and priority share a rank, higher ranks winning.</summary>
        public void computeRankings(int start)
        {
            List<Rule> all = new List<Rule>();
            processRules(r => all.Add(r));
            all.Sort((a, b) => a.compareRank(b));
            int rank = start;
            for (int i = 0; i < all.Count; i++)
            {
                if (i > 0 && all[i].compareRank(all[i - 1]) != 0)
                {
                    rank++;
                }
                all[i].setRank(rank);
            }
        }

        public void allocateAllPatternSlots()
        {
            throw new NotSupportedException("Allocating pattern variable slots: needs the full engine, which this stand-in does not contain");
        }

        public override Rule getRule(Item item, XPathContext context)
        {
            throw new NotSupportedException("Template rule selection: needs the full engine, which this stand-in does not contain");
        }

        public override Rule getRule(Item item, int min, int max, XPathContext context)
        {
            throw new NotSupportedException("Template rule selection: needs the full engine, which this stand-in does not contain");
        }

        public virtual void computeStreamability()
        {
        }

        public virtual void invertStreamableTemplates()
        {
        }

        public virtual void optimizeRules()
        {
        }

        protected internal virtual void exportUseAccumulators(ExpressionPresenter presenter)
        {
        }

        public virtual void explainTemplateRules(ExpressionPresenter @out)
        {
            throw new NotSupportedException("Explaining template rules: needs the full engine, which this stand-in does not contain");
        }

        protected internal virtual void reportAmbiguity(Item item, Rule r1, Rule r2, XPathContext c)
        {
        }
    }
}
