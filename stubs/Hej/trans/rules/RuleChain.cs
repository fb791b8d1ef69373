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

        public Rule head()
        {
            return headRule;
        }

        public void setHead(Rule head)
        {
            headRule = head;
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
