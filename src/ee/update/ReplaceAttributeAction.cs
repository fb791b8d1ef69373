using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.wrapper;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.update {
    /**
 * A single pending update action, against a specified target node (ordinarily in a query's in-memory
 * document tree or temporary tree).
 */
    public class ReplaceAttributeAction : PendingUpdateAction {
        /// <summary>
        /// The element that owns the replaced attribute. It is checked for mutability only when
        /// apply() runs.
        /// </summary>
        private readonly NodeInfo element;
        private readonly NodeInfo oldAttribute;
        private readonly AttributeMap newAttributes;
        private readonly bool inherit;

        /**
         * Create a replace attribute action. The replacement attributes must be nodes.
         *
         * @param element       the target element node
         * @param oldAttribute  the attribute to be replaced
         * @param newAttributes the replacement attributes
         * @param inherit       true to inherit namespace declarations, false to drop them
         */
        internal ReplaceAttributeAction(NodeInfo element, NodeInfo oldAttribute,
            AttributeMap newAttributes, bool inherit) {
            this.element = element;
            this.oldAttribute = oldAttribute;
            this.newAttributes = newAttributes;
            this.inherit = inherit;
        }

        /**
         * Determine whether inherited namespaces are preserved
         *
         * @return true if inherited namespaces are preserved
         */
        public bool isInheritNamespaces() {
            return inherit;
        }

        /**
         * Perform the update action that has been prepared.
         *
         * @param context the XPath dynamic evaluation context: may be used, for example, for logging or tracing
         * @param affectedRootSet the set of tree roots that are affected by updates so far
         * @throws XPathException if this update is found to conflict with another pending update
         */
        public override void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet) {
            // Mutability is checked at apply time, so a non-updateable element fails only when the
            // list is applied.
            if (!(element is MutableNodeInfo)) {
                throw new XPathException("Attempting to update a non-updateable element");
            }

            affectedRootSet.Add((MutableNodeInfo)element.getRoot());

            ((MutableNodeInfo)element).removeAttribute(oldAttribute);
            // This size is computed but never used afterwards.
            int size = newAttributes.size();

            foreach (AttributeInfo att in newAttributes) {
                NodeName name = att.getNodeName();
                SimpleType type = att.getType();
                string value = att.getValue();
                int properties = att.getProperties();
                // A replacement that repeats a name already on the element, or one earlier in the
                // same replacement set, raises an error. Attributes added before the error remain
                // on the element.
                if (element.getAttributeValue(name.getURI(), name.getLocalPart()) != null) {
                    throw new XPathException("Attempting to add an attribute that already exists");
                }

                ((MutableNodeInfo)element).addAttribute(name, type, value, properties, inherit);
            }

            ((MutableNodeInfo)element).removeTypeAnnotation();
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
            return element;
        }

        /// <summary>
        /// Exposed so that the action's correctness can be checked against other pending updates.
        /// </summary>
        public NodeInfo getOldAttribute() {
            return oldAttribute;
        }

        public AttributeMap getNewAttributes() {
            return newAttributes;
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
            // Phase 3 runs after renames (phase 0) and after non-element value replacements (phase
            // 1), but before element value replacement (phase 4).
            return 3;
        }
    }
}
