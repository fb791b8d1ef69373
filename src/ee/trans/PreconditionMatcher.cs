using System;
using Saxon.Hej.expr;
using Saxon.Hej.icu.impl;
using Saxon.Hej.trans.rules;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// This class may be used when searching for a match of rules in a rule chain. Unlike the
    /// normal rule search, which searches all the rules in the chain, this class supports
    /// pre-optimized collections of rules from which preconditions have been extracted. The
    /// optimization consists of two processes: first, each precondition is evaluated once
    /// for a single item; the results of these evaluations are stored separately for each rule
    /// that holds the precondition. Then, when searching for a rule, we can quickly select
    /// those rules for which every condition evaluates to true for the selected item.
    /// The fact that the search is done in this
    /// optimized way is private to the implementation; these means that if preconditions
    /// cannot be extracted (for example, if the match pattern is too complex or if there
    /// are too many rules) then the search is done non-optimizably on the full set of rules.
    /// Calling code sees no difference.
    /// </summary>

    /// <remarks>
    /// <para>The level of optimization is limited: for example, we optimize away the call on
    /// match() for a rule that has been selected as a match, but we don't yet do any simplification
    /// of the remaining part of the pattern if it contains non-ancestor parts, which could lead to
    /// repeated evaluation in the pattern match. We also don't try to eliminate repeated evaluation
    /// of values that are used in several preconditions; and some types of precondition (such as
    /// tests on sequence length) can't quickly be evaluated on a single item.
    /// Future versions of the optimizer may remedy these limitations.</para>
    /// <para>This class is really a manifestation of the State design pattern.</para>
    /// </remarks>

    public class PreconditionMatcher : RuleSearchState
    {
        /// <summary>
        /// The context supplies the item against which characteristics are evaluated. One matcher
        /// serves a single candidate item, since its caches are never reset.
        /// </summary>
        private readonly XPathContext context;
        private int[] preconditionState;
        /// <summary>
        /// Indexed by the characteristic slot number. A null entry means not yet computed, so a
        /// characteristic that evaluated to null would be recomputed on every request.
        /// </summary>
        private Object[] characteristics;   // values of characteristics, computed on demand

        /// <summary>
        /// Create a rule search state initialized for a particular context; normally
        /// the context will contain a currentValue that is used as the input to the pattern
        /// match. The context must also contain a currentIterator.
        /// </summary>
        /// <param name="chain">the rule chain that will be searched</param>
        /// <param name="context">the dynamic evaluation context</param>

        public PreconditionMatcher(RuleChain chain, XPathContext context)
        {
            this.context = context;
            // When the chain carries no optimization data, both arrays stay null, and any call on
            // the accessors below would throw. These matchers must then not be used for
            // precondition checks.
            if (chain.optimizationData != null)
            {
                ModeEE.RuleChainOptimizationData optimizationData = (ModeEE.RuleChainOptimizationData) chain.optimizationData;
                // The array sizes equal the number of distinct preconditions and characteristics
                // recorded for the chain, so every slot number assigned from those collections is
                // in range.
                preconditionState = new int[optimizationData.preconditions.Count];
                characteristics = new Object[optimizationData.characteristics.Count];
            }
        }
 
        public int getPreconditionState(int slot)
        {
            return preconditionState[slot];
        }

        public void setPreconditionState(int slot, bool value)
        {
            // Stores a definite result. PRECONDITION_UNKNOWN is never written back, so a slot can
            // only move from unknown to known.
            preconditionState[slot] = value ? Precondition.PRECONDITION_TRUE : Precondition.PRECONDITION_FALSE;
        }

        public Object obtainCharacteristic(Characteristic chic)
        {
            Object value = characteristics[chic.getSlotNumber()];
            if (value == null)
            {
                value = chic.evaluate(context);
                characteristics[chic.getSlotNumber()] = value;
            }
            return value;
        }

    }
}
