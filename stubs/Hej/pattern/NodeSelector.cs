// Plain stand-in for the core engine's NodeSelector: only the members that src/ uses.
using System;
using Saxon.Hej.om;

namespace Saxon.Hej.pattern
{
    /// <summary>A node predicate given by a delegate.</summary>
    public class NodeSelector : NodePredicate
    {
        private readonly Func<NodeInfo, bool> predicate;

        private NodeSelector(Func<NodeInfo, bool> predicate)
        {
            this.predicate = predicate;
        }

        public static NodeSelector of(Func<NodeInfo, bool> predicate)
        {
            return new NodeSelector(predicate);
        }

        public bool test(NodeInfo node)
        {
            return predicate(node);
        }
    }
}
