/*
 * Fills in the containing simple type as a restriction in three passes. prepareAttributes starts
 * the derivation and sets the base from a base attribute. validate checks the order and count of
 * the children, and that the base comes from either the attribute or a simpleType child.
 * postValidate binds a local simpleType child as the base and adds a facet for each facet,
 * assertion or saxon:preprocess child; it does nothing when no containing type was found.
 */
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Handles xs:restriction inside xs:simpleType: it sets the derivation method and the base
    /// type (named by the base attribute, or given as a local xs:simpleType child) of the
    /// containing simple type definition, and adds the facets of its facet children, assertions
    /// and saxon:preprocess children.
    /// </summary>
    public class XSDSimpleTypeRestriction : XSDSimpleTypeDerivation
    {
        /// <summary>
        /// Set whenever a base attribute is present, even if its name fails to resolve, so validate
        /// does not also report a missing base.
        /// </summary>
        private bool foundBase;

        public XSDSimpleTypeRestriction()
        {
        }

        protected internal override void prepareAttributes()
        {
            // On failure typeDefinition stays null, which makes postValidate skip its work, and
            // the attributes are not checked.
            if (!startDerivation("restriction"))
            {
                return;
            }
            AttributeMap atts = attributes();
            string[] permitted = { "base", "id" };
            allowAttributes(atts, permitted);
            processId();
            string baseAtt = atts.getValue("", "base");
            if (baseAtt != null)
            {
                foundBase = true;
                TypeReference baseRef = referenceNamedType(baseAtt, "a base type");
                // A null reference means the error was already reported, and the base is left
                // unset.
                if (baseRef != null)
                {
                    typeDefinition.setBaseTypeReference(baseRef);
                }
            }
        }

        public override void validate(SchemaCompiler compiler)
        {
            bool seenAnnotation = false;
            bool seenSimpleType = false;
            bool seenOther = false;
            foreach (NodeInfo child in children())
            {
                switch (child.getFingerprint())
                {
                    case StandardNames.XS_ANNOTATION:
                        // An annotation after any simpleType or facet child is out of place:
                        // annotation then simpleType passes, but simpleType then annotation fails.
                        checkAnnotation(seenSimpleType || seenOther, ref seenAnnotation);
                        break;
                    case StandardNames.XS_SIMPLE_TYPE:
                        if (foundBase)
                        {
                            mutuallyExclusiveElementAndAttribute("simpleType", "base");
                        }
                        if (seenSimpleType)
                        {
                            duplicateElement("simpleType");
                        }
                        if (seenOther)
                        {
                            error("The <simpleType> child must come before any facets");
                        }
                        seenSimpleType = true;
                        break;
                    default:
                        // These are the children that makeFacet turns into facets; once one is
                        // seen, a later simpleType child is out of order.
                        if (child is XSDFacet || child is SaxonPreprocess ||
                            child.getFingerprint() == StandardNames.XS_ASSERTION)
                        {
                            seenOther = true;
                        }
                        else
                        {
                            illegalElement(child);
                        }
                        break;
                }
            }
            // The case with both a base attribute and a simpleType child was reported per child
            // above, so only the case with neither is left.
            if (!foundBase && !seenSimpleType)
            {
                error("A <restriction> element must either have a @base attribute or a <simpleType> child");
            }
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            if (typeDefinition == null)
            {
                return; // error already reported
            }
            foreach (NodeInfo child in children())
            {
                // If a base attribute was also present, this replaces the reference set in
                // prepareAttributes; the conflict was already reported in validate.
                if (child.getFingerprint() == StandardNames.XS_SIMPLE_TYPE)
                {
                    // A local simpleType is the base, bound directly to its definition.
                    typeDefinition.setBaseTypeReference(referenceLocalType(child));
                }
                else
                {
                    Facet facet = makeFacet(child);
                    // Annotations give null and add no facet.
                    if (facet != null)
                    {
                        typeDefinition.addFacet(facet);
                    }
                }
            }
        }

        /// <summary>
        /// The facet that a child of a restriction stands for: a facet element, an assertion, or a
        /// saxon:preprocess element; null for any other child.
        /// </summary>
        internal static Facet makeFacet(NodeInfo child)
        {
            if (child is XSDFacet xf)
            {
                return xf.getFacet();
            }
            if (child is SaxonPreprocess sp)
            {
                return new PreprocessFacet(sp.getAction(), sp.getReverseAction());
            }
            // An XSDAssert child counts only when its name is xs:assertion; an assertion that is
            // null gives no facet.
            if (child is XSDAssert xa && child.getFingerprint() == StandardNames.XS_ASSERTION)
            {
                Assertion assertion = xa.getAssertion();
                return assertion == null ? null : new AssertionFacet(assertion);
            }
            return null;
        }
    }
}
