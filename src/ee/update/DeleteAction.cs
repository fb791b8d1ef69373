using System;
using System.Collections.Generic;

using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.expr;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.ee.update
{
    /// <summary>
    /// A pending update action representing the effect of a "delete node X" expression.
    /// </summary>
    public class DeleteAction : PendingUpdateAction
    {

        /// <summary>
        /// Checked by the constructor to be a MutableNodeInfo, so the casts in apply do not fail.
        /// </summary>
        private readonly NodeInfo targetNode;

        /// <summary>
        /// Deletions run in this late phase, after inserts, so children can be inserted into a node
        /// that is later deleted.
        /// </summary>
        public const int PHASE = 5;

            /**
         * Create a delete action
         *
         * @param node the node to be deleted
         */

        public DeleteAction(NodeInfo node) {
        targetNode = node;
        if (!(node is MutableNodeInfo)) {
            throw new IllegalArgumentException( "Attempting to delete a non-updateable node");
        }
    }
        /**
         * Apply the updates
         *
         * @param context            the dynamic context
         * @param affectedRootSet the affected trees
         * @throws XPathException if an error occurs
         */

        public override void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet)
        {
        // The same node may be listed twice, or removed with an ancestor already; a deleted node
        // is skipped.
        if (!((MutableNodeInfo) targetNode).isDeleted()) {
            int kind = targetNode.getNodeKind();
            // Parent and root must be read before delete(), since they may no longer be reachable
            // afterwards.
            MutableNodeInfo parent = (MutableNodeInfo) targetNode.getParent();
            affectedRootSet.Add((MutableNodeInfo) targetNode.getRoot());
            ((MutableNodeInfo) targetNode).delete();
            // Removing an element, text or attribute can break the parent's validated type, so
            // that annotation is dropped; comments and processing instructions leave it.
            if (kind == Type.ATTRIBUTE || kind == Type.ELEMENT || kind == Type.TEXT) {
                parent.removeTypeAnnotation();
            }
        }
    }

        /**
         * Get the target node of this action
         *
         * @return the target node
         */

        public override NodeInfo getTargetNode()
        {
            return targetNode;
        }

        /**
         * Get the application phase number. In XQUF, the application of updates is broken down
         * into multiple phases. Within each phase, updates are made to "disjoint" nodes, so that
         * the order of applying updates is immaterial, but some updates in a phase might be bound
         * to conflict with updates in a subsequent phase. Earlier phases lead to more intuitive
         * results. For example, inserting children and deleting parents are in separate phases,
         * so that child insertion takes place first.
         *
         * @return the phase number
         */

        public override int getApplyPhase()
        {
        return PHASE;
    }
    }
}
