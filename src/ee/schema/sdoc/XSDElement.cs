/*
 * Compiles an xs:element in a schema document into an element declaration, a particle referring to
 * one, or both. prepareAttributes decides which: a top-level or named local element gets an
 * ElementDecl, and a local element gets an ElementParticle pointing either at its own declaration
 * or, with ref, only at a global name. Invalid combinations still receive placeholder components
 * so that later phases have objects to work on. validate checks child order and attribute/child
 * conflicts and records the enclosing complex type or group. postValidate attaches inline types,
 * type alternatives and identity constraints to the declaration.
 */
using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Element declaration in a schema - <code>xs:element</code> element in schema document
    /// </summary>
    public class XSDElement : SchemaElement
    {
        /// <summary>
        /// foundTypeReference records that a type attribute was present and isReference that a ref
        /// attribute was. validate uses both to reject inline children that conflict with them, and
        /// postValidate skips references entirely.
        /// </summary>
        private bool foundTypeReference, isReference;

        /*@Nullable*/
        private StructuredQName elementName;

        /*@Nullable*/
        private ElementDecl element;

        /*@Nullable*/
        private ElementParticle elementParticle;

        /**
         * Constructor should not be called directly, instances should be made using the makeElement factory method.
         */

        public XSDElement()
        {
        }

        protected internal override void prepareAttributes()
        {
            var schema = getSchema();

            var atts = attributes();
            isReference = atts.getValue("", "ref") != null;
            string[] attNames;
            // Top-level declarations must have a name and may not carry occurrence, form, ref or
            // targetNamespace attributes. Local ones may not carry abstract, final or
            // substitutionGroup.
            if (isTopLevel()) {
                attNames = new string[]{"abstract", "block", "default", "final", "fixed", "id", "name",
                                        "nillable", "substitutionGroup", "type"};
                allowAttributes(atts, attNames);
                requireAttribute(atts, "name");
            } else {
                attNames = new string[]{"block", "default", "fixed", "form", "id", "maxOccurs", "minOccurs",
                                        "name", "nillable", "ref", "targetNamespace", "type"};
                allowAttributes(atts, attNames);
            }

            // Resolves the effective form. An explicit value must be qualified or unqualified, a
            // top-level element is always qualified, and a local one inherits the schema's
            // elementFormDefault, falling back to unqualified when that is null.
            string form = atts.getValue("", "form");
            if (form != null) {
                if (!form.Equals("qualified") && !form.Equals("unqualified")) {
                    invalidAttributeValue("form", form, "Must be 'qualified' or 'unqualified'");
                }
            } else if (isTopLevel()) {
                form = "qualified";
            } else {
                form = getXSDSchema().getElementFormDefault();
                if (form == null) {
                    form = "unqualified";
                }
            }

            string targetNamespace = atts.getValue("", "targetNamespace");
            // A local targetNamespace needs XSD 1.1 and a name, and excludes form; each of the
            // three checks reports independently.
            if (targetNamespace != null) {
                if (getXSDSchema().getSchemaCompiler().getLanguageVersion() == Configuration.XSD10) {
                    error("The targetNamespace cannot be defined locally unless XSD 1.1 is enabled");
                }
                if (atts.getValue("", "name") == null) {
                    error("If there is no @name then there must be no @targetNamespace");
                }

                checkMutuallyExclusiveAttributes("targetNamespace", "form");
            }

            string name = atts.getValue("", "name");
            if (name != null) {
                // The declaration's generated id is its path in the schema document, and it keeps
                // this element's namespace context for resolving QNames later.
                element = new ElementDecl((EnterpriseConfiguration)getConfiguration(), isTopLevel(), this);
                element.setGeneratedId(Navigator.getPath(this));
                element.setNamespaceResolver(makeNamespaceContext());
                StructuredQName elemName;
                try {
                    // The name is resolved with getComponentName(name, 1) when a targetNamespace
                    // is given or the form is qualified, and with getComponentName(name, 2)
                    // otherwise. A failure stores the invalid-name placeholder and reports the
                    // error, so processing goes on.
                    if (targetNamespace != null || "qualified".Equals(form)) {
                        elemName = getComponentName(name, 1);
                    } else {
                        elemName = getComponentName(name, 2);
                    }
                } catch (SchemaException err) {
                    elemName = StandardNames.SQ_XS_INVALID_NAME;
                    error(err.Message);
                }
                elementName = elemName;
                element.setElementName(elemName);
                if (!isTopLevel()) {
                    // must be before checks on ref attribute to avoid NPEs on invalid schema
                    elementParticle = new ElementParticle((EnterpriseConfiguration)getConfiguration(), this);
                    // The particle names, and directly references, the declaration just built, and
                    // is registered as a schema component.
                    elementParticle.setTargetComponentName(elemName);
                    elementParticle.setReference(element);

                    schema.addComponent(elementParticle);

                    if (atts.getValue("", "type") == null && !hasChildNodes() && !isReference) {
                        // If the local element declaration has no type, no children and
                        // no ref attribute, and
                        // if there is a global element with the same name, then there's a good chance
                        // that they meant to write ref rather than name.

                        bool found = 
                            schema.getElementDecl(elemName) != null;
                        // If the schema lookup finds nothing, the schema document's children are
                        // scanned for an xs:element whose name attribute equals the local part.
                        // For example, a global name="item" together with a local <xs:element
                        // name="item"/> that has no type triggers the warning.
                        if (!found) {
                            // search for a global element by hand
                            string localName = elemName.getLocalPart();
                            foreach (NodeInfo gc in getXSDSchema().children(
                                    NodeSelector.of(x => x is XSDElement && localName.Equals(x.getAttributeValue("", "name")))))
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found){
                            warning("Local element declaration matches the name of a global element, and allows any content." +
                                    " Did you mean to write ref='" + name + "' instead of name='" + name +
                                    "'? To suppress this warning, add type='xs:anyType'");
                        }
                    }
                }
            } else if (!isReference) {
                // With neither name nor ref the error is reported, and placeholders are created
                // further down.
                error("Either the @name or the @ref attribute must be supplied");
            }

            string refAtt = atts.getValue("", "ref");
            // A reference builds only a particle naming the global declaration, so element stays
            // null unless a name was also given, which is then rejected as mutually exclusive.
            if (refAtt != null) {
                StructuredQName elemName;
                try {
                    elemName = getComponentName(refAtt);
                } catch (SchemaException err) {
                    elemName = StandardNames.SQ_XS_INVALID_NAME;
                    error(err.Message);
                }
                elementName = elemName;
                elementParticle = new ElementParticle((EnterpriseConfiguration)getConfiguration(), this);
                elementParticle.setTargetComponentName(elemName);
                schema.addComponent(elementParticle);

                // Each declaration-only attribute is checked against ref separately, so every
                // conflicting attribute gets its own report.
                checkMutuallyExclusiveAttributes("ref", "name");
                checkMutuallyExclusiveAttributes("ref", "block");
                checkMutuallyExclusiveAttributes("ref", "default");
                checkMutuallyExclusiveAttributes("ref", "fixed");
                checkMutuallyExclusiveAttributes("ref", "form");
                checkMutuallyExclusiveAttributes("ref", "nillable");
                checkMutuallyExclusiveAttributes("ref", "type");
            }

            // Recovery for a top-level element without a usable name. A placeholder declaration
            // named after the line number (for example unnamed-error-element-at-line-12) keeps
            // later phases from meeting a null declaration.
            if (element == null && isTopLevel()) {
                // create the element somehow
                element = new ElementDecl((EnterpriseConfiguration)getConfiguration(), isTopLevel(), this);
                var path = new StringBuilder(64);
                generateId(path);
                element.setGeneratedId(path.ToString());
                element.setNamespaceResolver(getAllNamespaces());
                element.setElementName(new StructuredQName("", "", "unnamed-error-element-at-line-" + getLineNumber()));
            }

            // The same recovery for a local element with neither name nor ref, which also needs a
            // particle; this placeholder particle is not added to the schema's components.
            if (elementParticle == null && !isTopLevel()) {
                // create the element somehow
                element = new ElementDecl((EnterpriseConfiguration)getConfiguration(), isTopLevel(), this);
                var path = new StringBuilder(64);
                generateId(path);
                element.setGeneratedId(path.ToString());
                element.setNamespaceResolver(getAllNamespaces());
                var elemName = new StructuredQName(
                    "", "", "unnamed-error-element-at-line-" + getLineNumber());
                element.setElementName(elemName);
                elementParticle = new ElementParticle((EnterpriseConfiguration)getConfiguration(), this);
                elementParticle.setTargetComponentName(elemName);
            }

            processId();

            // Declaration properties are applied only when a declaration exists, which excludes
            // pure references.
            if (element != null) {
                string abstractAtt = atts.getValue("", "abstract");
                if (abstractAtt != null) {
                    bool isAbstract = parseBooleanAttribute("abstract", abstractAtt);
                    element.setAbstract(isAbstract);
                }

                string block = atts.getValue("", "block");
                // Without a block attribute the schema's blockDefault applies; an explicit value
                // may name only restriction, extension and substitution.
                if (block == null) {
                    element?.setBlock(getXSDSchema().getBlockDefault());
                } else {
                    var blockValue = parseFinalOrBlock("block", block, SchemaType.DERIVATION_RESTRICTION | SchemaType.DERIVATION_EXTENSION | SchemaType.DERIVE_BY_SUBSTITUTION);
                    element.setBlock(blockValue);
                }

                string defaultAtt = atts.getValue("", "default");
                if (defaultAtt != null) {
                    element.setValueConstraint(new ValueConstraint(ValueConstraint.Variety.DEFAULT, StringView.tidy(defaultAtt)));
                }

                string finalAtt = atts.getValue("", "final");
                // Likewise, final falls back to the schema's finalDefault, and an explicit value
                // may name only extension and restriction.
                if (finalAtt == null) {
                    element?.setFinalProhibitions(getXSDSchema().getFinalDefault());
                } else {
                    var finalValue = parseFinalOrBlock("final", finalAtt, SchemaType.DERIVATION_EXTENSION | SchemaType.DERIVATION_RESTRICTION);
                    element.setFinalProhibitions(finalValue);
                }

                string @fixed = atts.getValue("", "fixed");
                if (@fixed != null) {
                    // When default and fixed are both present they are reported as mutually
                    // exclusive. The fixed value is not applied, leaving the default constraint
                    // set above.
                    if (atts.getValue("", "default") != null) {
                        mutuallyExclusiveAttributes("default", "fixed");
                    } else {
                        element.setValueConstraint(new ValueConstraint(ValueConstraint.Variety.FIXED, StringView.tidy(@fixed)));
                    }
                }

                string substitutionGroupAtt = atts.getValue("", "substitutionGroup");
                if (substitutionGroupAtt != null) {
                    // substitutionGroup may list several heads separated by whitespace. Each head
                    // is resolved on its own, so one bad QName is reported without losing the
                    // others.
                    StringTokenizer st = new StringTokenizer(substitutionGroupAtt, " \t\n\r");
                    while (st.hasMoreTokens()) {
                        string head = st.nextToken();
                        try {
                            StructuredQName headName = getComponentName(head);
                            element.addSubstitutionGroupHead(headName);
                        } catch (SchemaException err) {
                            error(err.Message);
                        }
                    }
                }

                string typeAtt = atts.getValue("", "type");
                if (typeAtt != null) {
                    // Set before resolution, so validate still treats the type attribute as
                    // present even if its name fails to resolve.
                    foundTypeReference = true;

                    try {
                        var fp = getFingerprint(typeAtt);
                        checkPermittedType(fp, typeAtt, "an element type");
                        // The reference records only the fingerprint taken from the type
                        // attribute. An inline type in postValidate replaces it with a reference
                        // whose target is set directly.
                        var typeRef = new TypeReference(fp, element.getConfiguration(), this); 
                        element.setTypeReference(typeRef);
                    } catch (SchemaException err) {
                        error(err.Message);
                    }
                }

                string nillable = atts.getValue("", "nillable");
                if (nillable != null) {
                    bool nil = parseBooleanAttribute("nillable", nillable);
                    element.setNillable(nil);
                }
            }
            
            // Occurrence limits apply only where a particle exists, which means local elements.
            // min starts at 1 when minOccurs is absent.
            if (elementParticle != null) {
                string minOccurs = atts.getValue("", "minOccurs");
                int min = 1;
                if (minOccurs != null) {
                    min = processMinOccurs(minOccurs);
                    elementParticle.setMinOccurs(min);
                }

                string maxOccurs = atts.getValue("", "maxOccurs");
                int max;
                if (maxOccurs != null) {
                    max = processMaxOccurs(maxOccurs);
                    // An explicit maxOccurs below min is an error, for example minOccurs="2"
                    // maxOccurs="1"; unbounded is -1 and skips the check.
                    if (max >= 0 && max < min)
                    {
                        error("maxOccurs is less than minOccurs");
                    }
                    elementParticle.setMaxOccurs(max);
                } else {
                    // With minOccurs present and maxOccurs absent, maxOccurs takes the default
                    // value 1. For example, minOccurs="3" alone is an error, and minOccurs="0"
                    // alone gives maxOccurs 1.
                    if (min > 0) {
                        elementParticle.setMaxOccurs(1);
                    } else {
                        elementParticle.setMaxOccurs(1);
                    }
                    max = elementParticle.getMaxOccurs();
                    if (max != -1 && elementParticle.getMinOccurs() > max) {
                        error("maxOccurs must not be less than minOccurs");
                    }
                }
            }
        }

        /**
         * Get the element declaration corresponding to this element element (or null if the element is a reference)
         *
         * @return the element declaration
         */

        /*@Nullable*/
        public ElementDecl getElementDeclaration()
        {
            return element;
        }

        /**
         * Get the element particle corresponding to this element element (or null if it is a global element
         * declaration)
         *
         * @return the element particle
         */

        /*@Nullable*/
        public ElementParticle getElementParticle()
        {
            return elementParticle;
        }

        /**
         * Validate this element
         *
         * @param compiler XSDCompiler to hold the SchemaCompiler processing the document
         */

        public override void validate(SchemaCompiler compiler)
        {
            string targetNamespace = getAttributeValue("", "targetNamespace");
            // A local targetNamespace equal to the schema's own needs no extra check.
            if (targetNamespace != null && !targetNamespace.Equals(getXSDSchema().getTargetNamespace()))
            {
                checkLocalTargetNamespace("element");
            }

            // The state tables below enforce the child order annotation?, (simpleType |
            // complexType)?, alternative*, then (unique | key | keyref)*. Every state is final, so
            // any accepted prefix, including no children at all, is complete.
            checkContentModel(stateTerms, stateTargets, false);

            if (element != null) {
                // find the containing complex type or group so we can register the element declaration with it
                AxisIterator parent = iterateAxis(AxisInfo.ANCESTOR);
                NodeInfo p;
                // The nearest enclosing complex type or named group on the ancestor axis wins,
                // whichever comes first.
                while ((p = parent.next()) != null) {
                    if (p is XSDComplexType) {
                        element.setContainingComplexType(((XSDComplexType)p).getComplexType());
                        break;
                    }else if (p is XSDGroup) {
                        element.setContainingModelGroup(((XSDGroup)p).getGroupDeclaration());
                        break;
                    }
                }
            }

            /*@Nullable*/ XSDAlternative previousAlternative = null;

            foreach (NodeInfo curNode in children()) {
                string local = curNode.getLocalPart();
                switch (curNode.getFingerprint()) {
                    case StandardNames.XS_COMPLEX_TYPE:
                        // Inline type children conflict with ref and with a type attribute, and
                        // each conflict is reported separately.
                        if (isReference) {
                            mutuallyExclusiveElementAndAttribute("complexType", "ref");
                        }
                        if (foundTypeReference) {
                            mutuallyExclusiveElementAndAttribute("complexType", "type");
                        }
                        break;
                    case StandardNames.XS_SIMPLE_TYPE:
                        if (isReference) {
                            mutuallyExclusiveElementAndAttribute("simpleType", "ref");
                        }
                        if (foundTypeReference) {
                            mutuallyExclusiveElementAndAttribute("simpleType", "type");
                        }
                        break;
                    case StandardNames.XS_ALTERNATIVE:
                        if (isReference) {
                            mutuallyExclusiveElementAndAttribute("alternative", "ref");
                        }
                        // Under XSD 1.0 the first xs:alternative is reported and the method
                        // returns, so later children are not checked.
                        if (compiler.getLanguageVersion() == Configuration.XSD10) {
                            error("Conditional Type Assignment requires XML Schema 1.1 to be enabled");
                            return;
                        }
                        // Only the last alternative may omit test. When another alternative
                        // follows one without a condition, the error is reported against the
                        // earlier alternative.
                        if (previousAlternative != null && previousAlternative.getTypeAlternative().getCondition() == null) {
                            previousAlternative.error("The test attribute is required on all alternatives except the last");
                        }
                        previousAlternative = (XSDAlternative)curNode;
                        break;
                    case StandardNames.XS_UNIQUE:
                    case StandardNames.XS_KEY:
                    case StandardNames.XS_KEYREF:
                        // Identity constraints belong to a declaration, so they may not appear on
                        // a reference.
                        if (isReference) {
                            mutuallyExclusiveElementAndAttribute(local, "ref");
                        }
                        break;
                    case StandardNames.XS_ANNOTATION:
                        break;
                    default:
                        illegalElement(curNode);
                        break;
                }
            }
        }

        protected internal override bool isFinalState(int state) => state == 0 || state == 1 || state == 2 || state == 3 || state == 4;

        /// <summary>
        /// From state 0, an annotation leads to 1, an inline type to 2, an alternative to 4 and an
        /// identity constraint to 3. State 3 accepts only identity constraints, so key followed by
        /// alternative is rejected.
        /// </summary>
        private static readonly int[] state0terms = new int[] { StandardNames.XS_ANNOTATION, StandardNames.XS_SIMPLE_TYPE, StandardNames.XS_KEY, StandardNames.XS_COMPLEX_TYPE, StandardNames.XS_KEYREF, StandardNames.XS_UNIQUE, StandardNames.XS_ALTERNATIVE };
        private static readonly int[] state0targets = new int[] { 1, 2, 3, 2, 3, 3, 4 };
        private static readonly int[] state1terms = new int[] { StandardNames.XS_SIMPLE_TYPE, StandardNames.XS_KEY, StandardNames.XS_COMPLEX_TYPE, StandardNames.XS_KEYREF, StandardNames.XS_UNIQUE, StandardNames.XS_ALTERNATIVE };
        private static readonly int[] state1targets = new int[] { 2, 3, 2, 3, 3, 4 };
        private static readonly int[] state2terms = new int[] { StandardNames.XS_KEY, StandardNames.XS_KEYREF, StandardNames.XS_UNIQUE, StandardNames.XS_ALTERNATIVE };
        private static readonly int[] state2targets = new int[] { 3, 3, 3, 4 };
        private static readonly int[] state3terms = new int[] { StandardNames.XS_KEY, StandardNames.XS_KEYREF, StandardNames.XS_UNIQUE };
        private static readonly int[] state3targets = new int[] { 3, 3, 3 };
        private static readonly int[] state4terms = new int[] { StandardNames.XS_KEY, StandardNames.XS_KEYREF, StandardNames.XS_UNIQUE, StandardNames.XS_ALTERNATIVE };
        private static readonly int[] state4targets = new int[] { 3, 3, 3, 4 };
        
        private static readonly int[][] stateTerms = new int[][] { state0terms, state1terms, state2terms, state3terms, state4terms };

        private static readonly int[][] stateTargets = new int[][] { state0targets, state1targets, state2targets, state3targets, state4targets };

        public override void postValidate(SchemaCompiler compiler)
        {
            // A reference has no local declaration to decorate, and element may be null for it.
            if (isReference) {
                return;
            }

            /*@Nullable*/ TypeAlternative alternative = null;

            foreach (NodeInfo child in children()) {
                int fp = child.getFingerprint();
                switch (fp) {
                    // An inline type replaces any type reference on the declaration with one whose
                    // target is set directly, and the type is told which element declares it.
                    case StandardNames.XS_COMPLEX_TYPE:
                        UserDefinedType ct = ((XSDComplexType)child).getComplexType();
                        TypeReference ctref = new TypeReference(ct.getFingerprint(), element.getConfiguration(), child);
                        ctref.setTarget(ct);
                        element.setTypeReference(ctref);
                        ct.setContainingDeclaration(elementName, true);
                        break;
                    case StandardNames.XS_SIMPLE_TYPE:
                        UserDefinedType st = ((XSDSimpleType)child).getSimpleTypeDefinition();
                        TypeReference streference = new TypeReference(st.getFingerprint(), element.getConfiguration(), child);
                        streference.setTarget(st);
                        element.setTypeReference(streference);
                        st.setContainingDeclaration(elementName, true);
                        ((UserSimpleType)st).setContextComponent(element);
                        break;
                    // Alternatives are added in document order, and the variable keeps the last
                    // one for the check after the loop.
                    case StandardNames.XS_ALTERNATIVE:
                        XSDAlternative a = (XSDAlternative)child;
                        alternative = a.getTypeAlternative();
                        element.addTypeAlternative(alternative);
                        break;
                    case StandardNames.XS_UNIQUE:
                    case StandardNames.XS_KEY:
                    case StandardNames.XS_KEYREF:
                        // Each identity constraint child contributes its reference to the
                        // declaration, again in document order.
                        XSDIdentityConstraint idc = (XSDIdentityConstraint)child;
                        IdentityConstraintReference icr = idc.getIdentityConstraint();
                        element.addIdentityConstraint(icr);
                        break;
                    default:
                        break;
                }
            }
            // If the last alternative has a test, an unconditional alternative is appended using
            // the declared type, or xs:anyType when getTypeFingerprint returns -1. For example, an
            // element with type="T" and two alternatives that both have test attributes gets a
            // third, unconditional alternative of type T.
            if (alternative != null && alternative.getCondition() != null) {
                EnterpriseConfiguration config = (EnterpriseConfiguration)getConfiguration();
                alternative = new TypeAlternative(config, null, null);
                int fp0 = element.getTypeFingerprint();
                if (fp0 == -1) {
                    fp0 = StandardNames.XS_ANY_TYPE;
                }
                alternative.setTypeReference(new TypeReference(fp0, config, element));
                alternative.setLocator(this);
                element.addTypeAlternative(alternative);
            }
        }

    }
}
