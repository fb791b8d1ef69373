// Plain stand-in for the core engine's Rule: only the members that src/ calls.
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trace;

namespace Saxon.Hej.trans.rules
{
    /// <summary>
    /// One entry in a mode's rule chain: a pattern, the target invoked when it matches, and the
    /// precedence, priority and order used to choose between matching rules.
    /// </summary>
    public class Rule
    {
        protected internal Pattern pattern;
        protected internal RuleTarget action;
        protected internal int precedence;
        protected internal int minImportPrecedence;
        protected internal double priority;
        protected internal Rule next;
        protected internal int sequence;
        protected internal int part;
        private bool alwaysMatches;
        private int rank;

        public Rule()
        {
        }

        public Rule(Pattern p, RuleTarget o, int prec, int min, double prio, int seq, int part)
        {
            pattern = p;
            action = o;
            precedence = prec;
            minImportPrecedence = min;
            priority = prio;
            sequence = seq;
            this.part = part;
        }

        /// <summary>Copies the fields of another rule, and (if asked) its successors in the chain.</summary>
        public void copyFrom(Rule r, bool copyChain)
        {
            pattern = (Pattern)r.pattern.copy(new Saxon.Hej.expr.parser.RebindingMap());
            action = r.action;
            precedence = r.precedence;
            minImportPrecedence = r.minImportPrecedence;
            priority = r.priority;
            sequence = r.sequence;
            part = r.part;
            alwaysMatches = r.alwaysMatches;
            rank = r.rank;
            if (r.next != null && copyChain)
            {
                next = r.next.copy(true);
            }
        }

        public virtual Rule copy(bool copyChain)
        {
            Rule r2 = new Rule();
            r2.copyFrom(this, copyChain);
            return r2;
        }

        public int getSequence() { return sequence; }
        public RuleTarget getAction() { return action; }
        public Rule getNext() { return next; }
        public void setNext(Rule next) { this.next = next; }
        public Pattern getPattern() { return pattern; }
        public int getPrecedence() { return precedence; }
        public int getMinImportPrecedence() { return minImportPrecedence; }
        public double getPriority() { return priority; }
        public bool isAlwaysMatches() { return alwaysMatches; }
        public void setRank(int rank) { this.rank = rank; }

        /// <summary>Compares two rules by precedence, then priority: positive if this one wins.</summary>
        public int compareRank(Rule other)
        {
            if (precedence != other.precedence)
            {
                return precedence.CompareTo(other.precedence);
            }
            return priority.CompareTo(other.priority);
        }

        /// <summary>Tests the rule's pattern against an item.</summary>
        public bool matches(Item item, XPathContextMajor context)
        {
            return alwaysMatches || pattern.matches(item, context);
        }

        /// <summary>Writes any extra properties when the rule is exported; subclasses add theirs.</summary>
        public virtual void exportOtherProperties(ExpressionPresenter @out)
        {
        }
    }
}
