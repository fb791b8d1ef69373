// Plain stand-in for the core engine's RuleChain: only the members that src/ calls.

namespace Saxon.Hej.trans.rules
{
    /// <summary>A linked list of rules, in the order in which they are tried.</summary>
    public class RuleChain
    {
        private Rule headRule;
        /// <summary>Data attached by an optimizer (the enterprise mode stores its precondition index here).</summary>
        public object optimizationData;

        public RuleChain()
        {
        }

        public RuleChain(Rule head)
        {
            headRule = head;
        }

        public Rule head()
        {
            return headRule;
        }

        public void setHead(Rule head)
        {
            headRule = head;
        }

        /// <summary>Compares the first rules of two chains by precedence, then priority: positive if this one's is higher.</summary>
        public int compareRank(RuleChain other)
        {
            Rule a = head();
            Rule b = other.head();
            if (a.getPrecedence() != b.getPrecedence())
            {
                return a.getPrecedence().CompareTo(b.getPrecedence());
            }
            return a.getPriority().CompareTo(b.getPriority());
        }

        public int getLength()
        {
            int i = 0;
            for (Rule r = headRule; r != null; r = r.getNext())
            {
                i++;
            }
            return i;
        }
    }
}
