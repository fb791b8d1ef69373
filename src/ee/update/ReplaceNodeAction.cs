using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.update {
    /**
 * A single pending update action, against a specified target node (ordinarily in a query's in-memory
 * document tree or temporary tree).
 */
    public class ReplaceNodeAction : PendingUpdateAction {
        /// <summary>
        /// These are nodes already built in the parent's tree by ReplaceNodeExpression. An empty
        /// array removes the target node without putting anything in its place.
        /// </summary>
        private readonly NodeInfo[] content;

        private readonly MutableNodeInfo targetNode;

        private readonly bool inherit;

        /**
         * Create a replace action.
         *
         * @param content    the content of the replacement element
         * @param targetNode the element to be replaced
         * @param inherit    true to inherit namespace declarations
         */
        internal ReplaceNodeAction(NodeInfo[] content, MutableNodeInfo targetNode, bool inherit) {
            this.content = content;
            this.targetNode = targetNode;
            this.inherit = inherit;
        }

        /**
         * Perform the update action that has been prepared.
         *
         * @param context the XPath dynamic evaluation context: may be used, for example, for logging or tracing
         * @param affectedRootSet the set of tree roots that are affected by updates so far
         * @throws XPathException if this update is found to conflict with another pending update
         */
        public override void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet) {
            // The root is captured before the replacement, because the target node is detached
            // once it has been replaced.
            NodeInfo root = targetNode.getRoot();
            // The parent is assumed to be mutable and non-null; ReplaceNodeExpression checks both
            // before it creates the action.
            MutableNodeInfo parent = (MutableNodeInfo)targetNode.getParent();
            // If the parent or the target was already deleted earlier in the same list, the action
            // does nothing and no root is recorded.
            if (!parent.isDeleted()) {
                if (!targetNode.isDeleted()) {
                    targetNode.replace(content, inherit);
                    affectedRootSet.Add((MutableNodeInfo)root);
                    // The parent's type annotation is dropped because its content has changed.
                    parent.removeTypeAnnotation();
                }
            }
        }

        /**
         * After processing constituent expressions to create pending update list(s), we attempt
         * to merge the lists. The merge is permitted only if there is no conflict. For example, it is
         * an error to delete a node while inserting into it. In XQuery Update, static analysis ensures
         * that no query will be processed that contains conflicting updates, and so we don't have to
         * worry about detecting conflicts at this stage.
         *
         * The XQuery Update specification defines a partial ordering over update primitives. This
         * method uses the "phase" numbers: all update actions have a phase number, and every apply() method
         * for an update with a lower phase number must be evaluated before the apply() method of an
         * update with a higher phase number.
         *
         * @return the base node identifying the target of the update (or one of the targets), for
         * error reporting purposes
         */
        public override NodeInfo getTargetNode() {
            return targetNode;
        }

        /**
         * Get the new content. Used internally to check correctness of the action.
         *
         * @return the new content to be used (it fact it is the content from which
         * the new content is created by copying)
         */
        public NodeInfo[] getNewContent() {
            return content;
        }

        /**
         * After processing constituent expressions to create pending update list(s), we attempt
         * to merge the lists. The merge is permitted only if there is no conflict. For example, it is
         * an error to delete a node while inserting into it. In XQuery Update, static analysis ensures
         * that no query will be processed that contains conflicting updates, and so we don't have to
         * worry about detecting conflicts at this stage.
         *
         * The XQuery Update specification defines a partial ordering over update primitives. This
         * method uses the "phase" numbers: all update actions have a phase number, and every apply() method
         * for an update with a lower phase number must be evaluated before the apply() method of an
         * update with a higher phase number.
         *
         * @return the apply phase for this update action
         */
        public override int getApplyPhase() {
            // Phase 3 is shared with attribute replacement, so both kinds of replacement run after
            // renames and before element value replacement.
            return 3;
        }
    }
}
