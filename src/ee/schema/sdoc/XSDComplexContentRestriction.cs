/*
 * Handles a restriction element inside complex content. prepareAttributes marks the enclosing
 * complex type as derived by restriction and records its base type reference. validate checks the
 * children against the state tables. postValidate copies each child's attribute uses, wildcards,
 * particle, assertions and open content into that same complex type. If the enclosing type cannot
 * be found, complexType stays null and postValidate does nothing.
 */
using System;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDComplexContentRestriction : SchemaElement
    {
        /// <summary>
        /// The enclosing type, looked up rather than created here; everything this element records
        /// is written to it.
        /// </summary>
        private UserComplexType complexType;
        public XSDComplexContentRestriction()
        {
        }


        /// <summary>
        /// The derivation method and restriction flag are set before the attributes are read, so
        /// they are recorded even if the base name later fails to resolve.
        /// </summary>
        protected internal override void prepareAttributes()
        {
            try
            {
                complexType = getContainingComplexType();
            }
            catch (SchemaException e)
            {
                e.setLocator(this);
                error(e);
                return;
            }
            complexType.setDerivationMethodName("restriction");
            complexType.setRestriction(true);
            AttributeMap atts = attributes();
            string[] permitted = { "base", "id" };
            allowAttributes(atts, permitted);
            processId();
            string baseAtt = atts.getValue("", "base");
            // Without a base attribute, no base type reference is set here.
            if (baseAtt != null)
            {
                int baseNameCode;
                try
                {
                    baseNameCode = getFingerprint(baseAtt, 0);
                }
                catch (SchemaException e)
                {
                    error(e.Message);
                    return;
                }
                // Two fingerprints produce only a warning and two others produce an error; in all
                // four cases execution continues and the base reference is still built and set.
                if (baseNameCode == 634 ||
                        baseNameCode == 633)
                {
                    warning("Type " + baseAtt + " is recognized by Saxon but is not interoperable");
                }
                else if (baseNameCode == 632 ||
                        baseNameCode == 630)
                {
                    error("Type " + baseAtt + " cannot be used as a base type");
                }
                TypeReference baseType = new TypeReference(baseNameCode, (Eej.config.EnterpriseConfiguration)getConfiguration(), this);
                complexType.setBaseTypeReference(baseType);
            }
        }

        public override void validate(SchemaCompiler compiler)
        {
            checkContentModel(stateTerms, stateTargets, false);
        }

        /// <summary>
        /// Every state counts as final, so the children may stop after any term the tables accept,
        /// or be absent altogether.
        /// </summary>
        protected internal override bool isFinalState(int state)
        {
            return true;
        }

        public ComplexType getComplexType()
        {
            return complexType;
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            if (complexType == null)
            {
                return; // error already reported
            }
            foreach (NodeInfo child in children())
            {
                int fp = child.getFingerprint();
                // Dispatches on each child's fingerprint; a fingerprint not listed among the
                // cases, such as that of an annotation, is ignored.
                switch (fp)
                {
                    case StandardNames.XS_ANY_ATTRIBUTE:
                        {
                            AttributeWildcard wildcard = ((XSDAnyAttribute)child).getWildcard();
                            complexType.setAnyAttribute(wildcard);
                            break;
                        }

                    case StandardNames.XS_ATTRIBUTE:
                        {
                            AttributeUse use = ((XSDAttribute)child).getAttributeUse();
                            complexType.addAttributeUse(use);
                            break;
                        }

                    case StandardNames.XS_ATTRIBUTE_GROUP:
                        {
                            AttributeGroupReference ag = ((XSDAttributeGroup)child).getAttributeGroupReference();
                            complexType.addAttributeGroupReference(ag);
                            break;
                        }

                    // A compositor child supplies its model-group particle, while a group child
                    // below supplies its group reference; both go to setParticle.
                    case StandardNames.XS_CHOICE:
                    case StandardNames.XS_SEQUENCE:
                    case StandardNames.XS_ALL:
                        Particle p = ((XSDCompositor)child).getModelGroupParticle();
                        complexType.setParticle(p);
                        break;

                    case StandardNames.XS_GROUP:
                        Particle gp = ((XSDGroup)child).getGroupReference();
                        complexType.setParticle(gp);
                        break;

                    case StandardNames.XS_ASSERT:
                        Assertion assertion = ((XSDAssert)child).getAssertion();
                        complexType.addAssertion(assertion);
                        break;

                    // An open content child without an element wildcard passes a null wildcard,
                    // but its mode is still passed along.
                    case StandardNames.XS_OPEN_CONTENT:
                        ElementWildcard s = ((XSDOpenContent)child).getElementWildcard();
                        Wildcard wild = s == null ? null : s.getWildcard();
                        string mode = ((XSDOpenContent)child).getMode();
                        complexType.setOpenContentWildcard(wild, mode, true);
                        break;

                }
            }
        }

#pragma warning disable CA1861 // Avoid constant arrays as arguments
        /// <summary>
        /// Parallel tables: for state i, the term at each position of stateTerms[i] leads to the
        /// state at the same position of stateTargets[i]. States 3 and 6 each allow just one term,
        /// which leads to state 6, so once state 6 is reached only that term may follow.
        /// </summary>
        private static readonly int[] state0terms = { 586, 619, 582, 612, 578, 585, 580, 576, 584, 596 };
        private static readonly int[] state0targets = { 2, 2, 6, 4, 5, 1, 3, 2, 1, 2 };
        private static readonly int[] state1terms = { 584, 585, 580, 582 };
        private static readonly int[] state1targets = { 1, 1, 3, 6 };
        private static readonly int[] state2terms = { 584, 585, 580, 582 };
        private static readonly int[] state2targets = { 1, 1, 3, 6 };
        private static readonly int[] state3terms = { 582 };
        private static readonly int[] state3targets = { 6 };
        private static readonly int[] state4terms = { 596, 586, 576, 619 };
        private static readonly int[] state4targets = { 2, 2, 2, 2 };
        private static readonly int[] state5terms = { 586, 619, 582, 612, 585, 580, 576, 584, 596 };
        private static readonly int[] state5targets = { 2, 2, 6, 4, 1, 3, 2, 1, 2 };
        private static readonly int[] state6terms = { 582 };
        private static readonly int[] state6targets = { 6 };
        private static readonly int[][] stateTerms = { state0terms, state1terms, state2terms, state3terms, state4terms, state5terms, state6terms };
        private static readonly int[][] stateTargets = { state0targets, state1targets, state2targets, state3targets, state4targets, state5targets, state6targets };
#pragma warning restore CA1861 // Avoid constant arrays as arguments
    }
}
