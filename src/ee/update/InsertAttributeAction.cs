using System;
using System.Collections.Generic;

using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.expr;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.update
{
    /// <summary>
    /// A pending update action representing the effect of an "insert attribute" expression.
    /// </summary>
    public class InsertAttributeAction : PendingUpdateAction {

        private MutableNodeInfo element;
        private NodeName name;
        private SimpleType typeCode;
        private String value;
        private int properties;
        private bool inherit;

        /**
         * Construct an Insert Attribute Action
         *
         * @param element    the element node to which the attribute/namespace is being added
         * @param name       the name of the attribute/namespace node
         * @param typeCode   the type of the attribute node
         * @param value      the string value of the attribute node
         * @param properties properties to be given to the attribute node
         */

        internal InsertAttributeAction(MutableNodeInfo element, NodeName name, SimpleType typeCode,
                                           String value, int properties, bool inherit) {
            this.element = element;
            // The name goes through fixNodeName before storing, so the duplicate check and insert
            // use that form.
            this.name = fixNodeName(name);
            this.typeCode = typeCode;
            this.value = value;
            this.properties = properties;
            this.inherit = inherit;
        }

        /**
         * Get the value of the xut:namespace-inheritance attribute
         *
         * @return true if the value of xut:namespace-inheritance is "yes",
         * false if it is "no"
         */

        public bool isInheritNamespaces() {
            return inherit;
        }

        /**
         * Apply an updated attribute action
         *
         * @param context            the dynamic context
         * @param affectedRootSet the trees affected
         * @throws XPathException if an error occurs
         */

        public override void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet)
        {
        // Duplicates are checked against the element as it is when this action runs, so two
        // inserts of one name in the same list make the second fail with XUDY0021.
        if (element.getAttributeValue(name.getURI(), name.getLocalPart()) != null) {
            throw new XPathException(
                    "Attempt to insert an attribute " + name.getDisplayName() + " that is already present on the target element",
                    "XUDY0021");
        }
        // The tree is recorded before the attribute is added, so it counts as affected even if
        // addAttribute throws.
        affectedRootSet.Add((MutableNodeInfo) element.getRoot());
            element.addAttribute(name, typeCode, value, properties, inherit);
        // Any new attribute makes the element's validated type unreliable, so it is always
        // dropped.
        element.removeTypeAnnotation();
    }

        /**
         * Get the target node of this action
         *
         * @return the target node
         */

        public override NodeInfo getTargetNode()
        {
            return element;
        }

        /**
         * Ask for the name of the new attribute
         *
         * @return the attribute name
         */

        public NodeName getAttributeName() {
            return name;
        }

        /**
         * Get the new type of the attribute
         *
         * @return the new type
         */

        public SimpleType getNewTypeCode() {
            return typeCode;
        }

        /**
         * Get new string value of the node
         *
         * @return the string being inserted as an attribute value
         */

        public string getNewStringValue() {
            return value;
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

        public override int getApplyPhase() {
            // Same phase as positional child inserts.
            return 2;
        }
    }
}
