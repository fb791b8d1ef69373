// Plain stand-in for the core engine's SingletonIntersectExpression class: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an intersect whose first operand is a single node.</summary>
    public class SingletonIntersectExpression : VennExpression
    {
        public SingletonIntersectExpression(Expression p1, int op, Expression p2) : base(p1, op, p2)
        {
        }

        /// <summary>True if the iterator delivers the given node (compared by identity).</summary>
        public static bool containsNode(SequenceIterator iter, NodeInfo node)
        {
            Item n;
            while ((n = iter.next()) != null)
            {
                if (n.Equals(node))
                {
                    iter.close();
                    return true;
                }
            }
            return false;
        }
    }
}
