using System;
using System.Collections.Generic;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Hej.trans;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.ee.update {
    /// <summary>
    /// A pending update action representing the effect of an "insert nodes" expression. This applies
    /// to any of "insert into(as first|as last)?", "insert after", "insert before"
    /// </summary>
    /// 
    public class InsertAction : PendingUpdateAction {

        /// <summary>
        /// Position codes passed by callers; they must match values used where the action is built.
        /// </summary>
        private const int INTO_AS_FIRST = 116;
        private const int INTO_AS_LAST = 117;
        private const int AFTER = 118;
        private const int BEFORE = 119;
        private const int INTO = 120;

        private readonly NodeInfo[] content;
        private readonly MutableNodeInfo targetNode;
        private readonly int position;
        private readonly bool inheritNamespaces;


        /**
         * A pending update action representing the effect of an "insert" expression. Conflict resolution relies
         * on the ID of the create expression; consequently all clauses of the same create expression must
         * share the same create expression ID.
         *
         * @param content          the nodes to be inserted
         * @param targetNode       the target node (after, before, as first, or as last)
         * @param position         the insert position: before, after, into, into as first,
         *                         or into as last
         * @param inherit          true if the inserted nodes are to inherit the existing namespaces
         */

        public InsertAction(NodeInfo[] content, MutableNodeInfo targetNode, int position, bool inherit) {
            this.content = content;
            this.targetNode = targetNode;
            this.position = position;
            this.inheritNamespaces = inherit;
        }

        /**
         * Apply the action
         *
         * @param context            the dynamic context
         * @param affectedRootSet the set of trees to be updated.
         * @throws XPathException if an error occurs
         */

        public override void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet)
        {
        // Only element or text content can break the target's validated type; inserted comments
        // and processing instructions keep the annotation.
        bool containsElementOrText = false;
        foreach ( NodeInfo node in content) {
            int kind = node.getNodeKind();
            if (kind == Type.ELEMENT || kind == Type.TEXT) {
                containsElementOrText = true;
                break;
            }
        }

        switch (position) {
            
            case INTO_AS_FIRST:
                targetNode.insertChildren(content, true, inheritNamespaces);
                if (containsElementOrText) {
                    targetNode.removeTypeAnnotation();
                }
                break;
            case INTO_AS_LAST:
            // A plain "into" places content at the end, like "as last", but runs in an earlier
            // phase.
            case INTO:
                targetNode.insertChildren(content, false, inheritNamespaces);
                if (containsElementOrText) {
                    targetNode.removeTypeAnnotation();
                }
                break;
            case BEFORE:
                // Sibling inserts change the parent's content, so the parent's annotation is the
                // one dropped; a target with no parent fails on the cast.
                targetNode.insertSiblings(content, true, inheritNamespaces);
                if (containsElementOrText) {
                    ((MutableNodeInfo) targetNode.getParent()).removeTypeAnnotation();
                }
                break;
            case AFTER:
                targetNode.insertSiblings(content, false, inheritNamespaces);
                if (containsElementOrText) {
                    ((MutableNodeInfo) targetNode.getParent()).removeTypeAnnotation();
                }
                break;
            default:
                throw new UnsupportedOperationException("Unknown insert position " + position);
        }

        // Recorded only after a successful insert; an unknown position throws first and records no
        // tree.
        affectedRootSet.Add((MutableNodeInfo) targetNode.getRoot());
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
         * results.
         *
         * @return the phase number
         */

        public override int getApplyPhase()
        {
            // Plain "into" runs in phase 1, before the positional inserts in phase 2, so a later
            // positional insert on the same element applies to the content already added.
            if (position != INTO) {
                return 2;
            }
            return 1;
        }
    }
}
