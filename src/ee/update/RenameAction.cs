using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.tree.wrapper;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.update {
    /**
 * A single pending update action, against a specified target node (ordinarily in a query's in-memory
 * or temporary tree).
 */
    public class RenameAction : PendingUpdateAction {
        /**
         * Phase: we need to evaluate this before any actions that may add content to the element
         */
        private const int PHASE = 0;

        /// <summary>
        /// Typed as NodeInfo but cast to MutableNodeInfo in apply(), so the creator must supply an
        /// updateable node. RenameExpression checks this before it builds the action.
        /// </summary>
        private readonly NodeInfo node;

        private readonly NodeName newName;

        private readonly bool inherit;

        /**
         * Create a rename action
         *
         * @param node      the target node (a node whose name is to be changed)
         * @param newName   the new name for the target node
         * @param inherit   true to retain namespace declarations
         */
        internal RenameAction(NodeInfo node, NodeName newName, bool inherit) {
            this.node = node;
            // The name is normalized once at construction, so getNewName() returns the same value
            // that apply() passes to rename().
            this.newName = fixNodeName(newName);
            this.inherit = inherit;
        }

        public override void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet) {
            // The root is recorded before renaming so the tree is included in later processing of
            // affected roots even if rename() throws after a partial change.
            affectedRootSet.Add((MutableNodeInfo)node.getRoot());
            ((MutableNodeInfo)node).rename(newName, inherit);
            // Only elements and attributes have their type annotation dropped, because a new name
            // makes any earlier schema type invalid. Processing instructions carry no type
            // annotation.
            switch (node.getNodeKind()) {
                case Type.ELEMENT:
                case Type.ATTRIBUTE:
                    ((MutableNodeInfo)node).removeTypeAnnotation();
                    break;
            }
        }

        public override NodeInfo getTargetNode() {
            return node;
        }

        /**
         * Get the new name. Used internally to check correctness of the action.
         *
         * @return the new name to be used (it fact it is the name, or string, that
         * forms the basis for generating the new name)
         */
        public NodeName getNewName() {
            return newName;
        }

        /// <summary>
        /// Phase 0 runs renames before any action that may add content. Otherwise inserted children
        /// would be checked against the old name's namespace bindings.
        /// </summary>
        public override int getApplyPhase() {
            return PHASE;
        }

        /// <summary>
        /// Passed to rename() to decide whether namespace declarations are retained on the renamed
        /// node.
        /// </summary>
        public bool isInheritNamespaces() {
            return inherit;
        }
    }
}
