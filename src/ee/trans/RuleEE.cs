using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.pattern;
using Saxon.Hej.trace;
using Saxon.Hej.trans.rules;
using Saxon.Impl.Helpers;
using Rule = Saxon.Hej.trans.rules.Rule;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// A Rule is a template rule within a Mode. It may represent either an xsl:template
    /// rule or a built-in template rule.
    /// </summary>
    /// <remarks>
    /// This subclass of the <c>Rule</c> class holds additional optimization infromation relevant to Saxon-EE
    /// </remarks>
    public class RuleEE : Rule
    {
        /// <summary>
        /// Preconditions that must all hold before the rule's pattern can match. An empty list
        /// means checkPreconditions always succeeds.
        /// </summary>
        private IList<Precondition> preconditions = new List<Precondition>();

        public RuleEE()
        {
        }

        public RuleEE(Pattern p, RuleTarget o, int prec, int min, double prio, int seq, int part) : base(p, o, prec, min, prio, seq, part)
        {
        }

        public override Rule copy(bool copyChain)
        {
            RuleEE r2 = new RuleEE();
            r2.copyFrom(this, copyChain);
            return r2;
        }

        public IList<Precondition> getPreconditions()
        {
            return preconditions;
        }

        public void addPrecondition(Precondition condition)
        {
            // When the list is empty it is replaced by a new empty list before the add; the result
            // is the same as adding to the old one.
            if (preconditions.Count == 0)
            {
                preconditions = new List<Precondition>();
            }
            preconditions.Add(condition);
        }

        /// <summary>
        /// Stops at the first precondition that fails. Each precondition's result is cached in the
        /// matcher, so later rules that share it do not evaluate it again.
        /// </summary>
        public bool checkPreconditions(PreconditionMatcher state)
        {
            foreach (Precondition condition in preconditions)
            {
                if (!condition.isSatisfied(state))
                {
                    return false;
                }
            }
            return true;
        }


        public override void exportOtherProperties(ExpressionPresenter @out)
        {
        }
    }
}
