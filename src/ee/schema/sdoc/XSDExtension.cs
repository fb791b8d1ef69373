/*
 * Compiles an xs:extension element into the derivation settings of its containing complex type.
 * prepareAttributes finds that type, marks it as derived by extension and records the base type
 * from the base attribute. validate checks child order with a state table and rejects model groups
 * and open content under simple content. postValidate then copies attributes, wildcards, the
 * content particle, assertions and open content from the children onto the type.
 */
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// xs:extension element in XSD schema document.
    /// </summary>
    public class XSDExtension : SchemaElement
    {
        /*@Nullable*/
        private UserComplexType complexType;

        /// <summary>
        /// True when the parent is xs:simpleContent; this decides whether validate forbids
        /// content-model children.
        /// </summary>
        private bool isSimpleContent;

        /**
         * Constructor should not be called directly, instances should be made using the makeElement factory method.
         */

        public XSDExtension()
        {
        }

        protected internal override void prepareAttributes()
        {
            // If no containing complex type can be found, the error is located at this element and
            // the method returns with complexType null, which makes postValidate do nothing.
            try {
                complexType = getContainingComplexType();
            } catch (SchemaException err) {
                err.setLocator(this);
                error(err);
                return;
            }

            isSimpleContent = getParent() is XSDSimpleContent;

            // The derivation method is set before the attributes are checked, so it is recorded
            // even if base turns out to be missing.
            complexType.setDerivationMethodName("extension");

            var atts = attributes();
            var attNames = new string[] { "base", "id" };
            allowAttributes(atts, attNames);
            string baseAtt = atts.getValue("", "base");

            if (baseAtt != null) {
                int baseType;
                // An unresolvable base QName, like a missing base attribute, is reported and
                // returns before processId, leaving the base type reference unset.
                try {
                    baseType = getFingerprint(baseAtt);
                } catch (SchemaException err) {
                    error(err.Message);
                    return;
                }

                checkPermittedType(baseType, baseAtt, "a base type");

                // The base is recorded as a fingerprint-based reference on the complex type being
                // extended.
                TypeReference baser = new TypeReference(baseType, complexType.getConfiguration(), this);
                complexType.setBaseTypeReference(baser);
            } else {
                missingAttribute("base");
                return;
            }

            processId();
        }

        /**
         * Validate this element
         *
         * @param compiler    XSDCompiler to hold the SchemaCompiler processing the document
         */

        public override void validate(SchemaCompiler compiler)
        {
            checkContentModel(stateTerms, stateTargets, false);
            // Simple content may not have model groups or open content. Only the first offending
            // child is reported, because the method returns there, and the message uses "An" for
            // all and "A" for the other group kinds.
            if (isSimpleContent) {
                foreach (NodeInfo curNode in children()) {
                    switch (curNode.getFingerprint()) {
                        case StandardNames.XS_CHOICE:
                        case StandardNames.XS_SEQUENCE:
                        case StandardNames.XS_ALL:
                        case StandardNames.XS_GROUP:
                            string local = curNode.getLocalPart();
                            error((local.Equals("all") ? "An" : "A") + " " + Err.wrap(local, Err.ELEMENT) +
                                          " model group cannot appear in simple content");
                            return;
                        case StandardNames.XS_OPEN_CONTENT:
                            error("An <openContent> element cannot appear in simple content");
                            return;
                        default:
                            // no action
                            break;
                    }
                }
            }
        }

        /**
         * Ask whether a state is a final state
         *
         * @param state the state in question
         * @return true if the state is one in which it is permissible to stop
         */

        protected internal override bool isFinalState(int state)
        {
            // Every state is final, so any accepted prefix of children, including none, is
            // complete.
            return true;
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            // Null only when prepareAttributes could not find the containing type; there is then
            // nothing to populate.
            if (complexType == null) {
                return;
            }

            foreach (NodeInfo child in children()) {
                switch (child.getFingerprint()) {
                    case StandardNames.XS_ANY_ATTRIBUTE:
                        AttributeWildcard awild = ((XSDAnyAttribute)child).getWildcard();
                        complexType.setAnyAttribute(awild);
                        break;
                    case StandardNames.XS_ATTRIBUTE:
                        AttributeUse au = ((XSDAttribute)child).getAttributeUse();
                        complexType.addAttributeUse(au);
                        break;
                    case StandardNames.XS_ATTRIBUTE_GROUP:
                        AttributeGroupReference agref = ((XSDAttributeGroup)child).getAttributeGroupReference();
                        complexType.addAttributeGroupReference(agref);
                        break;
                    // A group reference or a compositor becomes the type's particle; the state
                    // tables allow at most one of these.
                    case StandardNames.XS_GROUP:
                        ModelGroupParticle group = ((XSDGroup)child).getGroupReference();
                        complexType.setParticle(group);
                        break;
                    case StandardNames.XS_ALL:
                    case StandardNames.XS_CHOICE:
                    case StandardNames.XS_SEQUENCE:
                        ModelGroupParticle compositor = ((XSDCompositor)child).getModelGroupParticle();
                        complexType.setParticle(compositor);
                        break;
                    case StandardNames.XS_ASSERT:
                        Assertion assertion = ((XSDAssert)child).getAssertion();
                        complexType.addAssertion(assertion);
                        break;
                    case StandardNames.XS_OPEN_CONTENT:
                        ElementWildcard oc = ((XSDOpenContent)child).getElementWildcard();
                        // A missing wildcard on xs:openContent is passed on as null, together with
                        // the mode.
                        Wildcard w = oc == null ? null : oc.getWildcard();
                        string mode = ((XSDOpenContent)child).getMode();
                        complexType.setOpenContentWildcard(w, mode, true);
                        break;
                    default:
                        // no action
                        break;
                }
            }
        }

        /// <summary>
        /// The tables encode annotation?, openContent?, then at most one model group (all, choice,
        /// sequence or group), then attributes and attribute groups in any mix, anyAttribute?, and
        /// finally assert*. For example, openContent then sequence moves from state 0 to 4 to 2,
        /// and an attribute after anyAttribute is rejected because state 3 accepts only assert.
        /// </summary>
        private static readonly int[] state0terms = new int[] { StandardNames.XS_ALL, StandardNames.XS_SEQUENCE, StandardNames.XS_ASSERT, StandardNames.XS_OPEN_CONTENT, StandardNames.XS_ANNOTATION, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_CHOICE, StandardNames.XS_ATTRIBUTE, StandardNames.XS_GROUP };
        private static readonly int[] state0targets = new int[] { 2, 2, 6, 4, 5, 1, 3, 2, 1, 2 };
        private static readonly int[] state1terms = new int[] { StandardNames.XS_ATTRIBUTE, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_ASSERT };
        private static readonly int[] state1targets = new int[] { 1, 1, 3, 6 };
        private static readonly int[] state2terms = new int[] { StandardNames.XS_ATTRIBUTE, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_ASSERT };
        private static readonly int[] state2targets = new int[] { 1, 1, 3, 6 };
        private static readonly int[] state3terms = new int[] { StandardNames.XS_ASSERT };
        private static readonly int[] state3targets = new int[] { 6 };
        private static readonly int[] state4terms = new int[] { StandardNames.XS_ATTRIBUTE, StandardNames.XS_GROUP, StandardNames.XS_CHOICE, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ALL, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_SEQUENCE, StandardNames.XS_ASSERT };
        private static readonly int[] state4targets = new int[] { 1, 2, 2, 1, 2, 3, 2, 6 };
        private static readonly int[] state5terms = new int[] { StandardNames.XS_ALL, StandardNames.XS_SEQUENCE, StandardNames.XS_ASSERT, StandardNames.XS_OPEN_CONTENT, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_CHOICE, StandardNames.XS_ATTRIBUTE, StandardNames.XS_GROUP };
        private static readonly int[] state5targets = new int[] { 2, 2, 6, 4, 1, 3, 2, 1, 2 };
        private static readonly int[] state6terms = new int[] { StandardNames.XS_ASSERT };
        private static readonly int[] state6targets = new int[] { 6 };
        
        private static readonly int[][] stateTerms = new int[][] { state0terms, state1terms, state2terms, state3terms, state4terms, state5terms, state6terms};
        private static readonly int[][] stateTargets = new int[][] { state0targets, state1targets, state2targets, state3targets, state4targets, state5targets, state6targets };

    }
}
