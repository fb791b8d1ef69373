/*
 * Turns an xs:restriction inside xs:simpleContent into settings on the enclosing complex type, in
 * three steps. prepareAttributes finds that type, marks it as a restriction and records the base
 * type by fingerprint. validate checks the order of the children against the state tables at the
 * end of the file. postValidate then copies the attribute-related and assertion children onto the
 * type. Only when a local simple type or a facet is present does it build and register a new
 * anonymous content type. postValidate relies on prepareAttributes having set complexType, and
 * does nothing when it is null.
 */
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Handles xs:restriction inside xs:simpleContent. It sets the derivation method and base
    /// type of the enclosing complex type and adds its attribute uses, attribute group
    /// references, attribute wildcard and assertions. When it restricts the simple content
    /// (with facets, or with a local xs:simpleType child) it makes an anonymous simple type
    /// definition for the new content type: derived from the local simple type if there is one,
    /// otherwise from the simple content of the base type.
    /// </summary>
    public class XSDSimpleContentRestriction : SchemaElement
    {
        /// <summary>
        /// Stays null when the containing complex type cannot be found; postValidate treats that as
        /// an error already reported.
        /// </summary>
        private UserComplexType complexType;
        /// <summary>
        /// Remains -1 when the base attribute is absent or its name cannot be resolved.
        /// </summary>
        private int baseFingerprint = -1;

        public XSDSimpleContentRestriction()
        {
        }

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
            // These are set before the attributes are checked, so they hold even when the base
            // attribute turns out to be missing.
            complexType.setDerivationMethodName("restriction");
            complexType.setRestriction(true);
            AttributeMap atts = attributes();
            string[] permitted = { "base", "id" };
            allowAttributes(atts, permitted);
            processId();
            string baseAtt = atts.getValue("", "base");
            if (baseAtt == null)
            {
                // No base type reference is set on the complex type in this case.
                missingAttribute("base");
                return;
            }
            try
            {
                baseFingerprint = getFingerprint(baseAtt, USE_DEFAULT_NS);
            }
            catch (SchemaException e)
            {
                error(e.Message);
                return;
            }
            checkPermittedType(baseFingerprint, baseAtt, "a base type");
            // The reference holds only the fingerprint; the base type is found through it later.
            complexType.setBaseTypeReference(new TypeReference(baseFingerprint, (EnterpriseConfiguration)getConfiguration(), this));
        }

        public override void validate(SchemaCompiler compiler)
        {
            checkContentModel(stateTerms, stateTargets, false);
            foreach (NodeInfo child in children())
            {
                // The state tables accept xs:assert in any XSD version, so the version check is
                // made here and the error is reported on the assert element itself.
                if (child.getFingerprint() == StandardNames.XS_ASSERT && compiler.getLanguageVersion() == 10)
                {
                    ((SchemaElement)child).error("Assertions require XSD 1.1 to be enabled");
                }
            }
        }

        /// <summary>Every state may end the content: all children are optional.</summary>
        protected internal override bool isFinalState(int state)
        {
            // Every child is optional. For example, a restriction holding only an annotation ends
            // in state 1 and is accepted.
            return true;
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            if (complexType == null)
            {
                return; // error already reported
            }
            // The state tables let xs:simpleType appear only once, and only before any facet, so
            // localType is assigned at most once.
            SimpleTypeDefinition localType = null;
            IList<Facet> facets = new List<Facet>();
            foreach (NodeInfo child in children())
            {
                int fp = child.getFingerprint();
                switch (fp)
                {
                    case StandardNames.XS_SIMPLE_TYPE:
                        localType = ((XSDSimpleType)child).getSimpleTypeDefinition();
                        break;
                    case StandardNames.XS_ANY_ATTRIBUTE:
                        complexType.setAnyAttribute(((XSDAnyAttribute)child).getWildcard());
                        break;
                    case StandardNames.XS_ATTRIBUTE:
                        complexType.addAttributeUse(((XSDAttribute)child).getAttributeUse());
                        break;
                    case StandardNames.XS_ATTRIBUTE_GROUP:
                        complexType.addAttributeGroupReference(((XSDAttributeGroup)child).getAttributeGroupReference());
                        break;
                    case StandardNames.XS_ASSERT:
                        complexType.addAssertion(((XSDAssert)child).getAssertion());
                        break;
                    default:
                        // Any child not handled above, including xs:annotation, is passed to
                        // makeFacet, and only non-null results are kept.
                        Facet facet = XSDSimpleTypeRestriction.makeFacet(child);
                        if (facet != null)
                        {
                            facets.Add(facet);
                        }
                        break;
                }
            }
            // With no local type and no facets, the complex type keeps the simple content type of
            // its base, so no new type is made.
            if (localType == null && facets.Count == 0)
            {
                // The simple content type is inherited from the base type.
                return;
            }
            EnterpriseConfiguration config = (EnterpriseConfiguration)getConfiguration();
            SimpleTypeDefinition contentType = new SimpleTypeDefinition(config);
            contentType.setSystemId(getSystemId());
            contentType.setLineNumber(getLineNumber());
            contentType.setIsSimpleContent(true);
            contentType.setDerivationMethodName("restriction");
            // An anonymous name gives the new type a fingerprint, which the content reference
            // below is built from.
            NodeName anon = allocateAnonymousTypeCode();
            contentType.setTypeName(anon.getStructuredQName(), anon.getFingerprint());
            TypeReference baseRef;
            // A local type becomes the base directly, bound through setTarget, and the facets
            // narrow it. Otherwise the facets apply to the base named by the base attribute,
            // looked up through its fingerprint.
            if (localType != null)
            {
                baseRef = new TypeReference(localType.getFingerprint(), config, this);
                baseRef.setTarget(localType);
            }
            else
            {
                baseRef = new TypeReference(baseFingerprint, config, this);
            }
            contentType.setBaseTypeReference(baseRef);
            foreach (Facet facet in facets)
            {
                contentType.addFacet(facet);
            }
            // Links the anonymous content type to the complex type it belongs to.
            contentType.setContextComponent(complexType);
            // Registering the type as a schema component lets its base reference be resolved along
            // with the others.
            getSchema().addComponent(contentType);
            // Bound directly to the new type, so the complex type does not need to look it up by
            // its anonymous name.
            TypeReference contentRef = new TypeReference(contentType.getFingerprint(), config, this);
            contentRef.setTarget(contentType);
            complexType.setSimpleContentTypeReference(contentRef);
        }

        // Children: annotation?, simpleType?, facets*, (attribute | attributeGroup)*, anyAttribute?, assert*
        private static readonly int[] facetNames = {
            StandardNames.XSD_ENUMERATION, StandardNames.XSD_EXPLICIT_TIMEZONE, StandardNames.XSD_FRACTION_DIGITS,
            StandardNames.XSD_LENGTH, StandardNames.XSD_MAX_LENGTH, StandardNames.XSD_MAX_EXCLUSIVE,
            StandardNames.XSD_MAX_INCLUSIVE, StandardNames.XSD_MAX_SCALE, StandardNames.XSD_MIN_EXCLUSIVE,
            StandardNames.XSD_MIN_INCLUSIVE, StandardNames.XSD_MIN_LENGTH, StandardNames.XSD_MIN_SCALE,
            StandardNames.XSD_PATTERN, StandardNames.XSD_TOTAL_DIGITS, StandardNames.XSD_WHITESPACE,
            StandardNames.XSD_ASSERTION, StandardNames.SAXON_PREPROCESS,
            StandardNames.SAXON_MATCHING_SUBSTRING, StandardNames.SAXON_NON_MATCHING_SUBSTRING
        };

        /// <summary>
        /// Concatenates two arrays, for example {1, 2} and {3} give {1, 2, 3}; it builds the state
        /// tables below.
        /// </summary>
        private static int[] join(int[] a, int[] b)
        {
            int[] r = new int[a.Length + b.Length];
            a.CopyTo(r, 0);
            b.CopyTo(r, a.Length);
            return r;
        }

        /// <summary>
        /// Makes an array of count copies of value, for example repeat(2, 3) gives {2, 2, 2}, so
        /// each facet name gets the same target state.
        /// </summary>
        private static int[] repeat(int value, int count)
        {
            int[] r = new int[count];
            for (int i = 0; i < count; i++)
            {
                r[i] = value;
            }
            return r;
        }

        // State 0: start; 1: after annotation; 2: after simpleType or facets; 3: after attributes;
        // 4: after anyAttribute; 5: after assert.
        private static readonly int[] attributeNames = { StandardNames.XS_ATTRIBUTE, StandardNames.XS_ATTRIBUTE_GROUP };
        /// <summary>
        /// Row i lists the element names allowed in state i, and position by position they match
        /// row i of stateTargets. For example, in state 0 annotation leads to 1, simpleType and
        /// each facet lead to 2, attribute and attributeGroup lead to 3, anyAttribute to 4 and
        /// assert to 5.
        /// </summary>
        private static readonly int[][] stateTerms = {
            join(join(new[] { StandardNames.XS_ANNOTATION, StandardNames.XS_SIMPLE_TYPE }, facetNames),
                 join(attributeNames, new[] { StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_ASSERT })),
            join(join(new[] { StandardNames.XS_SIMPLE_TYPE }, facetNames),
                 join(attributeNames, new[] { StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_ASSERT })),
            join(facetNames, join(attributeNames, new[] { StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_ASSERT })),
            join(attributeNames, new[] { StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_ASSERT }),
            new[] { StandardNames.XS_ASSERT },
            new[] { StandardNames.XS_ASSERT }
        };
        /// <summary>
        /// Each row must be the same length and in the same order as its stateTerms row. Building
        /// the facet targets from facetNames.Length keeps the two tables aligned when a facet name
        /// is added.
        /// </summary>
        private static readonly int[][] stateTargets = {
            join(join(new[] { 1, 2 }, repeat(2, facetNames.Length)), new[] { 3, 3, 4, 5 }),
            join(join(new[] { 2 }, repeat(2, facetNames.Length)), new[] { 3, 3, 4, 5 }),
            join(repeat(2, facetNames.Length), new[] { 3, 3, 4, 5 }),
            new[] { 3, 3, 4, 5 },
            new[] { 5 },
            new[] { 5 }
        };
    }
}
