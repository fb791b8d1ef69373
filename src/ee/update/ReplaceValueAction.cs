using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.wrapper;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.update
{
    /**
 * A single pending update action, against a specified target node (ordinarily in a query's in-memory
 * document tree or temporary tree).
 */
    public class ReplaceValueAction : PendingUpdateAction {
        /// <summary>
        /// The new string value that replaces the node's current value when the action is applied.
        /// </summary>
        private readonly UnicodeString content;

        private readonly MutableNodeInfo targetNode;

        /**
         * Create a "replace value" action
         *
         * @param content    the new string value
         * @param targetNode the target node to be updated
         */
        internal ReplaceValueAction(UnicodeString content, MutableNodeInfo targetNode) {
            this.content = content;
            this.targetNode = targetNode;
        }

        public override void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet) {
            NodeInfo root = targetNode.getRoot();
            // Element, text and attribute nodes have their type annotation dropped after the value
            // changes. Other node kinds keep whatever annotation they have.
            targetNode.replaceStringValue(content);
            switch (targetNode.getNodeKind()) {
                case Type.ELEMENT:
                case Type.TEXT:
                case Type.ATTRIBUTE:
                    targetNode.removeTypeAnnotation();
                    break;
            }

            // The root was taken before the value changed, so the right tree is recorded even if
            // the replacement restructures the node.
            affectedRootSet.Add((MutableNodeInfo)root);
        }

        public override NodeInfo getTargetNode() {
            return targetNode;
        }

        public override int getApplyPhase() {
            if (targetNode.getNodeKind() == Type.ELEMENT) {
                // element content can be added by previous actions
                return 4;
            }
            else {
                // Values of non-element nodes are replaced in phase 1, after renames but before
                // node and attribute replacement in phase 3.
                return 1;
            }
        }
    }
}
