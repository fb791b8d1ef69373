// Plain stand-in for the core engine's GlobalOrderComparer class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a comparer of nodes in document order, across trees (ordered by document number).</summary>
    public sealed class GlobalOrderComparer : IComparer<Item>
    {
        private static readonly GlobalOrderComparer THE_INSTANCE = new GlobalOrderComparer();

        private GlobalOrderComparer()
        {
        }

        public static GlobalOrderComparer getInstance()
        {
            return THE_INSTANCE;
        }

        public int Compare(Item a, Item b)
        {
            NodeInfo n1 = (NodeInfo)a;
            NodeInfo n2 = (NodeInfo)b;
            if (n1.Equals(n2))
            {
                return 0;
            }
            long d1 = n1.getTreeInfo().getDocumentNumber();
            long d2 = n2.getTreeInfo().getDocumentNumber();
            if (d1 != d2)
            {
                return d1 < d2 ? -1 : 1;
            }
            return n1.compareOrder(n2);
        }
    }
}
