/*
 * Builds a UserComplexType from an xs:complexType element. prepareAttributes creates and names the
 * type, giving an unnamed type an anonymous name and registering it, and reads abstract, block,
 * final, mixed and defaultAttributesApply. validate checks the children and sets the content
 * variety from mixed and any simpleContent or complexContent child. postValidate either links a
 * redefinition to the old type under a fresh name or defaults the base to xs:anyType, then
 * assembleParticles gathers attributes, particles, assertions and open content. validate and
 * postValidate both use the complexType that prepareAttributes creates.
 */
using System;
using Saxon.Ejava.util;
using Saxon.Hej.type;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDComplexType : SchemaElement
    {
        /// <summary>
        /// True when the parent is an XSDRedefine. It turns off the duplicate-name check, requires
        /// a derivation child in validate, and selects the redefinition branch of postValidate.
        /// </summary>
        private bool isRedefinition;
        private UserComplexType complexType;
        /// <summary>
        /// Defaults to true; when it is false, assembleParticles does not add the schema's default
        /// attribute group.
        /// </summary>
        internal bool defaultAttributesApply = true;

        /// <summary>
        /// Empty when no mixed attribute is written, so validate can tell an unstated value from
        /// false when comparing it with the complexContent child's value.
        /// </summary>
        internal Optional<bool> mixed = Optional<bool>.empty();

        public XSDComplexType()
        {
        }

        protected internal override void prepareAttributes()
        {
            PreparedSchema schema = getSchema();
            complexType = new UserComplexType(schema.getConfiguration(), this);
            complexType.setSchemaDocumentURI(((NodeImpl)getParent()).getSystemId());
            isRedefinition = getParent() is XSDRedefine;
            AttributeMap atts = attributes();
            string debug;
            string name;
            string mixedAtt;
            string baseAtt;
            string fin;
            string block;
            string defAtts;
            // See if it is a global or local type
            if (isTopLevel())
            {
                string[] permitted = { "abstract", "block", "defaultAttributesApply", "final", "id", "mixed", "name" };
                allowAttributes(atts, permitted);
                requireAttribute(atts, "name");
            }
            else
            {
                string[] permitted = { "defaultAttributesApply", "id", "mixed" };
                allowAttributes(atts, permitted);
            }
            // A trimmed value of true or 1 for the debug attribute in the Saxon namespace sets the
            // type's debug flag; any other value is ignored.
            debug = atts.getValue("http://saxon.sf.net/", "debug");
            if (debug != null)
            {
                debug = Whitespace.trim(debug);
                if ("true".Equals(debug) || "1".Equals(debug))
                {
                    complexType.setSaxonDebug(true);
                }
            }
            processId();
            name = Whitespace.trim(atts.getValue("", "name"));
            if (name != null)
            {
                StructuredQName qName;
                int qNameCode;
                try
                {
                    qName = getComponentName(name, 1);
                }
                catch (SchemaException e)
                {
                    // On a bad name, the type gets the standard invalid-name QName, and the
                    // duplicate message would use a local name built from this element's hash
                    // code, e.g. invalid-complex-type-definition-12345.
                    qName = StandardNames.SQ_XS_INVALID_NAME;
                    name = "invalid-complex-type-definition-" + GetHashCode();
                    error(e.Message);
                }
                qNameCode = getNamePool().allocateFingerprint(qName.getURI(), qName.getLocalPart());
                complexType.setTypeName(qName, qNameCode);
                // A name already in the schema counts as a duplicate unless this is a
                // redefinition, which reuses an existing name on purpose, or unless the allocated
                // fingerprint is 1023 or below.
                if (!isRedefinition && schema.getSchemaType(complexType.getTypeName()) != null &&
                    qNameCode > 1023)
                {
                    duplicate("type", name);
                }
            }
            else
            {
                // An unnamed type gets an allocated anonymous name and is added to the schema's
                // anonymous types.
                NodeName newname = allocateAnonymousTypeCode();
                complexType.setTypeName(newname.getStructuredQName(), newname.getFingerprint());
                schema.addAnonymousType(complexType);
            }
            mixedAtt = Whitespace.trim(atts.getValue("", "mixed"));
            if (mixedAtt != null)
            {
                mixed = Optional<bool>.of(
                    parseBooleanAttribute("mixed", mixedAtt));
            }
            // From here on, variables are reused for other attributes: name holds abstract,
            // baseAtt holds block, and block holds defaultAttributesApply.
            name = atts.getValue("", "abstract");
            if (name != null)
            {
                bool abstr = parseBooleanAttribute("abstract", name);
                complexType.setAbstract(abstr);
            }
            baseAtt = atts.getValue("", "block");
            // Without a block attribute, the schema document's blockDefault applies; final falls
            // back to finalDefault in the same way.
            if (baseAtt == null)
            {
                complexType.setBlock(getXSDSchema().getBlockDefault());
            }
            else
            {
                int v = parseFinalOrBlock("block", baseAtt, 3);
                complexType.setBlock(v);
            }
            fin = atts.getValue("", "final");
            if (fin == null)
            {
                complexType.setFinalProhibitions(getXSDSchema().getFinalDefault());
            }
            else
            {
                int v = parseFinalOrBlock("final", fin, 3);
                complexType.setFinalProhibitions(v);
            }
            // Only true, 1, false and 0 are accepted after trimming; any other value is reported
            // and the default of true remains.
            block = Whitespace.trim(atts.getValue("", "defaultAttributesApply"));
            if (block != null)
            {
                if (block.Equals("true") || block.Equals("1"))
                {
                    defaultAttributesApply = true;
                }
                else if (block.Equals("false") || block.Equals("0"))
                {
                    defaultAttributesApply = false;
                }
                else
                {
                    invalidAttributeValue("defaultAttributesApply", block, "Must be true or false");
                }
            }
        }

        public UserComplexType getComplexType()
        {
            return complexType;
        }

        /// <summary>
        /// The variety is first set from this element's own mixed value and then replaced by any
        /// simpleContent or complexContent child.
        /// </summary>
        public override void validate(SchemaCompiler compiler)
        {
            checkContentModel(stateTerms, stateTargets, false);
            bool hasSimpleContent = false;
            bool hasComplexContent = false;
            // isMixed is false both when mixed is absent and when it is written as false.
            bool isMixed = mixed.isPresent() && mixed.get();
            complexType.setVariety(isMixed ? ComplexVariety.MIXED : ComplexVariety.ELEMENT_ONLY);
            foreach (NodeInfo child in children())
            {
                int fp = child.getFingerprint();
                if (fp == StandardNames.XS_SIMPLE_CONTENT)
                {
                    hasSimpleContent = true;
                    complexType.setVariety(ComplexVariety.SIMPLE);
                    // Under language version 11, mixed='true' beside simpleContent is an error;
                    // under other versions it is not checked here.
                    if (isMixed && compiler.getLanguageVersion() == 11)
                    {
                        error("The <complexType> must not specify mixed='true' when <simpleContent> is present");
                    }
                }
                else if (fp == StandardNames.XS_COMPLEX_CONTENT)
                {
                    hasComplexContent = true;
                    Optional<bool> childMixedAtt =
                            ((XSDComplexContent)child).getMixedAttribute();
                    // Under version 11, when both elements state mixed, the two Optionals must be
                    // equal. In every version the type becomes MIXED if either says true, e.g.
                    // absent on complexType and true on complexContent gives MIXED.
                    if (compiler.getLanguageVersion() == 11 &&
                            mixed.isPresent() && childMixedAtt.isPresent() && !mixed.Equals(childMixedAtt))
                    {
                        error("If mixed is specified on both <complexType> and <complexContent>, they must agree");
                    }
                    bool complexMixed = isMixed || (childMixedAtt.isPresent() && childMixedAtt.get());
                    complexType.setVariety(complexMixed ? ComplexVariety.MIXED : ComplexVariety.ELEMENT_ONLY);
                }
                else if (fp == StandardNames.XS_ASSERT)
                {
                    // Assertions and open content are rejected only when the language version is
                    // 10.
                    if (compiler.getLanguageVersion() == 10)
                    {
                        error("Assertions require XSD 1.1 to be enabled");
                    }
                }
                else if (fp == StandardNames.XS_OPEN_CONTENT)
                {
                    if (compiler.getLanguageVersion() == 10)
                    {
                        error("Open content requires XSD 1.1 to be enabled");
                    }
                }
            }
            // A redefinition needs a simpleContent or complexContent child, because postValidate
            // requires its base to be the type of the same name.
            if (isRedefinition && !(hasSimpleContent || hasComplexContent))
            {
                error("A redefined complex type must be derived by extension or restriction");
            }
        }

        protected override internal bool isFinalState(int state)
        {
            return true;
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            if (isRedefinition)
            {

                PreparedSchema externalSchema = ((XSDRedefine)getParent()).getExternalSchema();
                PreparedSchema thisSchema = ((XSDRedefine)getParent()).getRedefinedSchema();

                // This check runs before the external schema test, so it is reported even when
                // there is no external schema.
                if (complexType.getBaseTypeFingerprint() != complexType.getFingerprint())
                {
                    error("A redefined complex type must be based on the type with the same name");
                }
                if (externalSchema == null)
                {
                    return; // error already reported, no more to do
                }
                UserDefinedType redefined = (UserDefinedType)externalSchema.getSchemaType(complexType.getTypeName());
                if (redefined == null)
                {
                    error("Cannot redefine complex type " + Err.wrap(complexType.getName()) + " because it is not present in the redefined schema");
                    return;
                }
                // A simple type found under the name is reported, but processing continues with
                // the renaming below.
                if (redefined is SimpleType)
                {
                    error("Cannot redefine a simple type " + Err.wrap(complexType.getName()) + "as a complex type");
                }
                if (!((XSDRedefine)getParent()).getExternalSchemaDocumentURI().Equals(redefined.getSchemaDocumentURI()))
                {
                    compiler.warning("The redefined complex type was found, but not in the schema document " +
                           "referenced by the schemaLocation attribute of the containing <xs:redefine> element. This is not allowed by " +
                           "the XSD specification. However, Saxon does not currently enforce this rule.", this);
                }

                // The new level is one more than the redefined type's level, e.g. 0 becomes 1.
                complexType.setRedefinitionLevel(redefined.getRedefinitionLevel() + 1);
                string targetNamespace = getXSDSchema().getTargetNamespace();
                NamePool pool = getNamePool();
                // The old type is renamed to its local name plus this type's hash code, e.g. T
                // becomes T_12345 in the target namespace with the original prefix. The new type's
                // base is pointed at that name, so both types can be added to the redefining
                // schema.
                String newLocalName = pool.getLocalName(complexType.getFingerprint()) + "_" + complexType.GetHashCode();
                string prefix = complexType.getTypeName().getPrefix();
                int newNameCode = pool.allocateFingerprint(targetNamespace, newLocalName);
                redefined.setTypeName(new StructuredQName(prefix, targetNamespace, newLocalName), newNameCode);
                TypeReference redefinedRef = new TypeReference(newNameCode, complexType.getConfiguration(), this);
                complexType.setBaseTypeReference(redefinedRef);
                thisSchema.addType(redefined);
                thisSchema.addType(complexType);
                // For simple content, a content type that is a SimpleTypeDefinition also gets the
                // renamed base and is added to the schema as well.
                if (complexType.isSimpleContent())
                {
                    SimpleType ct = (SimpleType)complexType.getSimpleContentTypeReference().getTarget();
                    if (ct is SimpleTypeDefinition definition)
                    {
                        definition.setBaseTypeReference(redefinedRef);
                        thisSchema.addType(ct);
                    }
                }

            }
            else
            {
                // When no base is written, the base defaults to xs:anyType, with the reference's
                // target set to the AnyType instance straight away.
                if (complexType.getBaseTypeReference() == null)
                {
                    TypeReference anyTypeRef =
                            new TypeReference(StandardNames.XS_ANY_TYPE, complexType.getConfiguration(), this);
                    anyTypeRef.setTarget(AnyType.getInstance());
                    complexType.setBaseTypeReference(anyTypeRef);
                }

                // Only xs:anyType may have itself as its base; for any other type this is an
                // error.
                if (complexType.getBaseTypeFingerprint() == complexType.getFingerprint() &&
                        complexType.getFingerprint() != StandardNames.XS_ANY_TYPE)
                {
                    error("A complex type must not be based on itself");
                }
            }
            assembleParticles();
        }

        /// <summary>
        /// When the parent is an XSDOverride, the default attribute group and default open content
        /// come from the overridden schema document; otherwise they come from this element's own
        /// document.
        /// </summary>
        private void assembleParticles()
        {
            Wildcard openContentWildcard = null;
            string openContentModeAtt = null;
            XSDOverride over = (getParent()) as XSDOverride;
            XSDSchema originalSchema;
            if (over != null)
            {
                originalSchema = over.getOriginalSchemaDocument().getXSDSchema();
            }
            else
            {
                originalSchema = getXSDSchema();
            }
            AttributeGroupReference a = originalSchema.getDefaultAttributeGroupReference();
            // The default attribute group is added before any of the children's attribute uses and
            // references.
            if (a != null && defaultAttributesApply)
            {
                complexType.addAttributeGroupReference(a);
            }
            foreach (NodeInfo child in children())
            {
                int fp = child.getFingerprint();
                switch (fp)
                {
                    case StandardNames.XS_ANY_ATTRIBUTE:
                        AttributeWildcard wildcard = ((XSDAnyAttribute)child).getWildcard();
                        complexType.setAnyAttribute(wildcard);
                        break;
                    case StandardNames.XS_ATTRIBUTE:
                        AttributeUse use = ((XSDAttribute)child).getAttributeUse();
                        complexType.addAttributeUse(use);
                        break;
                    case StandardNames.XS_ATTRIBUTE_GROUP:
                        AttributeGroupReference ag = ((XSDAttributeGroup)child).getAttributeGroupReference();
                        complexType.addAttributeGroupReference(ag);
                        break;
                    case StandardNames.XS_ELEMENT:
                        ElementParticle p = ((XSDElement)child).getElementParticle();
                        complexType.setParticle(p);
                        break;
                    case StandardNames.XS_GROUP:
                        ModelGroupParticle gp = ((XSDGroup)child).getGroupReference();
                        complexType.setParticle(gp);
                        break;
                    // For complexContent, the open content wildcard and mode already held by the
                    // type are read back, so they take part in the decision below like an explicit
                    // openContent child.
                    case StandardNames.XS_COMPLEX_CONTENT:
                        openContentWildcard = complexType.getOpenContentWildcard();
                        openContentModeAtt = complexType.getOpenContentModeString();
                        break;
                    case StandardNames.XS_CHOICE:
                    case StandardNames.XS_SEQUENCE:
                    case StandardNames.XS_ALL:
                        complexType.setParticle(((XSDCompositor)child).getModelGroupParticle());
                        break;
                    case StandardNames.XS_ASSERT:
                        complexType.addAssertion(((XSDAssert)child).getAssertion());
                        break;
                    case StandardNames.XS_OPEN_CONTENT:
                        ElementWildcard s = ((XSDOpenContent)child).getElementWildcard();
                        openContentWildcard = s == null ? null : s.getWildcard();
                        openContentModeAtt = ((XSDOpenContent)child).getMode();
                        break;
                }
            }
            // An explicit wildcard is applied with its mode. Otherwise the schema default applies
            // unless the mode read is none, e.g. an openContent child with mode none and no
            // wildcard blocks the default.
            if (openContentWildcard != null)
            {
                complexType.setOpenContentWildcard(openContentWildcard, openContentModeAtt, true);
            }
            else
            {
                if (originalSchema.getDefaultOpenContentWildcard() != null && !"none".Equals(openContentModeAtt))
                {
                    complexType.setOpenContentWildcard(
                        originalSchema.getDefaultOpenContentWildcard(),
                        originalSchema.getDefaultOpenContentMode(),
                        originalSchema.defaultOpenContentAppliesToEmpty());
                }
            }
        }

#pragma warning disable CA1861 // Avoid constant arrays as arguments
        /// <summary>
        /// Parallel tables, as in the other schema elements: each term in stateTerms[i] leads to
        /// the state at the same position in stateTargets[i]. State 2 has no outgoing terms, and
        /// states 4 and 7 each allow only the one term that leads to state 7.
        /// </summary>
        private static readonly int[] state0terms = { 586, 619, 582, 612, 578, 585, 580, 620, 576, 584, 596, 587 };
        private static readonly int[] state0targets = { 3, 3, 7, 5, 6, 1, 4, 2, 3, 1, 3, 2 };
        private static readonly int[] state1terms = { 584, 585, 580, 582 };
        private static readonly int[] state1targets = { 1, 1, 4, 7 };
        private static readonly int[] state2terms = { };
        private static readonly int[] state2targets = { };
        private static readonly int[] state3terms = { 584, 585, 580, 582 };
        private static readonly int[] state3targets = { 1, 1, 4, 7 };
        private static readonly int[] state4terms = { 582 };
        private static readonly int[] state4targets = { 7 };
        private static readonly int[] state5terms = { 584, 596, 586, 585, 576, 580, 619, 582 };
        private static readonly int[] state5targets = { 1, 3, 3, 1, 3, 4, 3, 7 };
        private static readonly int[] state6terms = { 586, 619, 582, 612, 585, 580, 620, 576, 584, 596, 587 };
        private static readonly int[] state6targets = { 3, 3, 7, 5, 1, 4, 2, 3, 1, 3, 2 };
        private static readonly int[] state7terms = { 582 };
        private static readonly int[] state7targets = { 7 };
        private static readonly int[][] stateTerms = { state0terms, state1terms, state2terms, state3terms, state4terms, state5terms, state6terms, state7terms };
        private static readonly int[][] stateTargets = { state0targets, state1targets, state2targets, state3targets, state4targets, state5targets, state6targets, state7targets };
#pragma warning restore CA1861 // Avoid constant arrays as arguments
    }
}
