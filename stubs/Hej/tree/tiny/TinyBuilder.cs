// Plain stand-in for the core engine's TinyBuilder: only the members that src/ calls. This stand-in keeps the nodes as a linked tree.
using System;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.tree.linked;

namespace Saxon.Hej.tree.tiny
{
    /// <summary>
    /// Builds a tree from receiver events. The compact array-based tree of the full engine is not
    /// part of this stand-in: the tree built here is a linked tree, which answers the same navigation.
    /// </summary>
    public class TinyBuilder : LinkedTreeBuilder
    {
        private TreeStatistics.Statistics statistics;

        public TinyBuilder(PipelineConfiguration pipe) : base(pipe) { }

        /// <summary>Sets the size statistics used to pre-allocate the tree; kept, but unused by a linked tree.</summary>
        public virtual void setStatistics(TreeStatistics.Statistics stats) { statistics = stats; }

        /// <summary>The tree built, or null if nothing has been built.</summary>
        public virtual TreeInfo getTree()
        {
            NodeInfo root = getCurrentRoot();
            return root == null ? null : root.getTreeInfo();
        }

        public virtual TinyNodeImpl getLastCompletedElement()
        {
            throw new NotSupportedException("TinyBuilder.getLastCompletedElement: node numbers of the compact tree need the full engine, which this stand-in does not contain");
        }
    }
}
