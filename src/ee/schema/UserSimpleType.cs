using System;
using System.Collections.Generic;

using Saxon.Api;
using Saxon.Impl.Helpers;

using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.str;
using Saxon.Hej.style;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema
{
    public abstract class UserSimpleType : UserDefinedType, SimpleType, SerializableSchemaComponent
    {

        private IList<Facet> facetList = new List<Facet>(10);
        private IList<Facet> extendedFacetList;
        private SchemaComponent contextComponent;

        protected internal abstract void serializeVariety(SchemaModelSerializer serializer);

        public UserSimpleType()
        {
        }

        /*@NotNull*/
        /*@Override*/
        public override bool isSimpleType()
        {
            return true;
        }

        /*@Override*/
        public override bool isAtomicType()
        {
            return false;
        }

        /*@Override*/
        public override bool isIdType()
        {
            return false;
        }

        /*@Override*/
        public override bool isIdRefType()
        {
            return false;
        }

        public virtual bool isListType()
        {
            return false;
        }

        public virtual bool isUnionType()
        {
            return false;
        }

        /*@Nullable*/
        public SchemaComponent getContextComponent()
        {
            return contextComponent;
        }

        public void setContextComponent(SchemaComponent contextComponent)
        {
            this.contextComponent = contextComponent;
        }

        /**
         * Get the list of facets for this type
         *
         * @return the list of facets (this is the full list, including facets inherited from the base type)
         */

        public IList<Facet> getExtendedFacetList()
        {
            // The merged list is built once and cached. Calls to addFacet, setFacetList or
            // mergeEnumerationFacets made after this point do not change what later calls return.
            if (extendedFacetList != null)
            {
                return extendedFacetList;
            }
            else
            {
                extendedFacetList = addInheritedFacets(facetList);
                return extendedFacetList;
            }
        }

        /**
         * Add inherited facets to the local list
         *
         * @param localFacets the local facets defined on this type (not inherited)
         * @return the list with the inherited facets included
         */

        protected internal virtual IList<Facet> addInheritedFacets(/*@NotNull*/ IList<Facet> localFacets)
        {
            // Local facets go first, so getFacet finds a local facet before an inherited one of
            // the same class. An inherited facet is skipped when a local one has the same name,
            // except for patterns and assertions, which always add up.
            SchemaType baseType = getBaseType();
            if (baseType is UserSimpleType)
            {
                IList<Facet> mergedList = new List<Facet>(10);
                ISet<string> namesSeen = new HashSet<string>();
                foreach (Facet facet in localFacets)
                {
                    mergedList.Add(facet);
                    namesSeen.Add(facet.getName());
                }
                foreach (Facet facet in ((UserSimpleType)baseType).getExtendedFacetList())
                {
                    if (facet is PatternFacet || facet is AssertionFacet || !namesSeen.Contains(facet.getName()))
                    {
                        // we allow multiple patterns and assertions: all must be satisfied
                        mergedList.Add(facet);
                        namesSeen.Add(facet.getName());
                    }
                }
                return mergedList;
            }
            else
            {
                return localFacets;
            }
        }

        /*@NotNull*/
        /*@Override*/
        public override string getEQName()
        {
            return "Q{" + getTargetNamespace() + "}" + getName();
        }

        /**
         * Add a facet to the type definition
         *
         * @param facet the facet to be added.
         */
        public void addFacet(Facet facet)
        {
            facetList.Add(facet);
        }

        /**
         * Merge all the enumeration facets into a single facet (they are ORed, so they can be treated
         * as one facet). This is the equivalent of a "chameleon union" type - the effect will be to have
         * a number of alternative validators to choose between. We represent it in this way for greater
         * efficiency.
         *
         * @param compiler The schema compiler, used for reporting any errors and warnings found
         */

        public void mergeEnumerationFacets(SchemaCompiler compiler)
        {
            bool enumerationFacetsFound = false;
            EnumerationFacetSet enumFacet = new EnumerationFacetSet();
            PatternFacet patternFacet = null;

            // determine the base type, as the target base/prefix for any enumeration values
            ConversionRules rules = getConfiguration().getConversionRules();
            // The copied rules get the schema's notation set so NOTATION enumeration values can be
            // checked against it; the configuration's own rules object stays unchanged.
            rules = rules.copy();   // to avoid changing the master copy, which is shared and unchangeable
            rules.setNotationSet(compiler.getPreparedSchema());

            // The loop runs from the end so that removing entry i shifts only entries already
            // visited. Because of this, the pattern that becomes the place-holder is the last
            // unmerged pattern in the list, and earlier patterns are added to it as branches.
            for (int i = (facetList.Count - 1); i >= 0; i--)
            {
                Facet f = facetList[i];
                if (f is EnumerationFacet)
                {
                    EnumerationFacet ef = (EnumerationFacet)f;
                    SchemaType baseType = getBaseType();
                    AtomicSequence primitiveValue;
                    if (baseType is SimpleType)
                    {
                        try
                        {
                            // Each enumeration value is typed against the base type, not this
                            // type, because this type's facets are still being merged.
                            primitiveValue = ef.getTypedValue((SimpleType)baseType, rules);
                        }
                        catch (SchemaException e)
                        {
                            compiler.error("Enumeration value does not match base type. " + e.Message, this);
                            setValidationStatus(SchemaValidationStatus.INVALID);
                            // Returns at once, before the merged enumeration set is added:
                            // enumeration facets removed so far are lost, and the base type is not
                            // merged.
                            return;
                        }
                    }
                    else
                    {
                        primitiveValue = new StringValue(ef.getValue());
                    }
                    // Only single-item values are checked against the other facets. A list value
                    // holding several items skips this check.
                    if (primitiveValue.getLength() == 1)
                    {
                        // check each enumeration value against all the other facets except
                        // pattern and enumeration facets (things like minLength, assertion, etc)
                        // and issue a warning (not an error) if any of them do not match
                        AtomicValue av = (AtomicValue)primitiveValue.head();
                        foreach (Facet patternOrEnum in facetList)
                        {
                            // Enumeration, assertion and whitespace facets are excluded. Pattern
                            // facets are still tested here, on the value as written, so a value
                            // that breaks a pattern produces a warning, not an error.
                            if (!(patternOrEnum is EnumerationFacet ||
                                    patternOrEnum is EnumerationFacetSet ||
                                    patternOrEnum is AssertionFacet ||
                                    patternOrEnum is WhitespaceFacet) &&
                                !patternOrEnum.testAtomicValue(patternOrEnum is PatternFacet ? new StringValue(applyWhitespaceNormalization(ef.getValue())) : av))
                            {
                                UnicodeString actualValue = av.getUnicodeStringValue();
                                string message = "Enumeration value " + Err.wrap(actualValue, Err.VALUE) +
                                    " is not a valid instance of the type: it contravenes the " + patternOrEnum.getName() + " facet";
                                string explanation = patternOrEnum.getMessage();
                                if (explanation != null)
                                {
                                    message += ". " + explanation;
                                }
                                compiler.warning(message, this);
                            }
                        }
                    }
                    // Every enumeration facet is folded into one EnumerationFacetSet, which is
                    // added at the end of the list after the loop. Its values are ORed, so a value
                    // passes if it matches any one of them.
                    enumFacet.addEnumerationValue(primitiveValue, ef.getValue().ToString());
                    ListUtils.Remove<Facet>(facetList, i);
                    enumerationFacetsFound = true;
                }
                else if (f is PatternFacet)
                {
                    // Patterns marked do-not-merge stay as separate facets, so each must be
                    // satisfied on its own instead of being ORed with the others.
                    if (!((PatternFacet)f).isDoNotMerge())
                    {
                        if (patternFacet == null)
                        {
                            // the first pattern is used as the place-holder for subsequent patterns
                            patternFacet = (PatternFacet)f;
                        }
                        else
                        {
                            UnicodeString patternValue = facetList[i].getValue();
                            patternFacet.addBranch(patternValue);
                            ListUtils.Remove<Facet>(facetList, i);
                        }
                    }
                }
            }
            if (enumerationFacetsFound)
            {
                facetList.Add(enumFacet);
            }

            SchemaType st = getBaseType();
            // Recurses up the chain of user-defined base types, so every ancestor has its
            // enumerations and patterns merged too.
            if (st is UserSimpleType)
            {
                ((UserSimpleType)st).mergeEnumerationFacets(compiler);
            }
        }

        /**
         * Get a facet by its name.
         *
         * @param name the FacetInfo corresponding to the name of the facet
         * @return the Facet
         */

        public Facet getFacet(System.Type name)
        {
            // Classes are compared exactly, so a subclass of the requested facet class does not
            // match. The first match in the merged list wins, which means a local facet wins over
            // an inherited one.
            foreach (Facet f in getExtendedFacetList())
            {
                if (f.GetType() == name)
                {
                    return f;
                }
            }
            return null;
        }

        /**
         * Set the list of facets
         *
         * @param facetList the facets to be used
         */

        public void setFacetList(IList<Facet> facetList)
        {
            this.facetList = facetList;
        }

        /**
         * Convert the facet values (which may initially be defined using a generic syntax that specifies
         * the value as a string) into an appropriate form for the target type
         */

        public void convertFacetValues()
        {
            // Converts only local range facets, against the direct base type, which must be a
            // simple type for the cast to work.
            foreach (Facet facet in facetList)
            {
                if (facet is ValueRangeFacet)
                {
                    ((ValueRangeFacet)facet).convertToTargetType((SimpleType)getBaseType(), getConfiguration());
                }
            }
        }

        /**
         * Get the whitespace normalization that is to be applied to values of this type,
         * as an integer constant
         *
         * @return one of PRESERVE, COLLAPSE, REPLACE
         */
        public int getWhitespaceAction()
        {
            // A value of -1 means no whitespace facet was found in the merged list, including
            // inherited facets.
            int action = -1;
            Facet wf = getFacet(typeof(WhitespaceFacet));
            if (wf != null)
            {
                action = wf.getWhitespaceAction();
            }

            if (action == -1)
            {
                // no action found

                if (this is UserAtomicType && ((UserAtomicType)this).getPrimitiveType() == StandardNames.XS_STRING)
                {
                    TypeHierarchy th = getConfiguration().getTypeHierarchy();
                    if (th.isSubType((UserAtomicType)this, BuiltInAtomicType.TOKEN))
                    {
                        return Whitespace.COLLAPSE;
                    }
                    else if (th.isSubType((UserAtomicType)this, BuiltInAtomicType.NORMALIZED_STRING))
                    {
                        return Whitespace.REPLACE;
                    }
                    else
                    {
                        return Whitespace.PRESERVE;
                    }
                }

                // A union with no whitespace facet preserves whitespace. Every other case defaults
                // to collapse.
                if (isUnionType())
                {
                    return Whitespace.PRESERVE;
                }

                return Whitespace.COLLAPSE;
            }

            return action;
        }

        /**
         * Apply the value-space whitespace normalization rules for this type
         *
         * @param value the input string
         * @return the normalized string
         */

        public UnicodeString applyWhitespaceNormalization(UnicodeString value)
        {
            return Whitespace.applyWhitespaceNormalization(getWhitespaceAction(), value);
        }

        /**
         * Get the built-in type from which this type has been derived
         *
         * @return the nearest built-in type from which this type is derived
         */

        public SchemaType getBuiltInBaseType()
        {
            SchemaType st = this;
            // Steps up at least once, so the result is never this type. It keeps going while the
            // fingerprint is above 1023 and needs a base type at every step.
            do
            {
                st = st.getBaseType();
            } while (st.getFingerprint() > 1023);
            return st;
        }

        /**
         * Ask whether this Simple Type is a built-in type or not.
         *
         * @return true if this SchemaType is a built-in type.
         */

        public abstract bool isBuiltInType();

        /**
         * Check that this type is validly derived from a given type.
         *
         * @param type  the type from which this type is derived. This is currently
         *              always either an atomic type, a list type, or a union type.
         * @param block the derivation constraints that must not be used. This is the
         *              value of the BLOCK attribute on xsl:schema, and it applies to
         *              all types: it represents constraints that the user wants to apply
         *              over and above what the specification requires.
         * @throws SchemaException if the derivation is not allowed.
         */

        /*@Override*/
        public override void checkTypeDerivationIsOK(/*@NotNull*/ SchemaType type, int block)
        {
            string message = isTypeDerivationOK(this, type, block);
            if (message != null)
                throw new SchemaException(message);
        }

        /**
         * Determine whether this SchemaComponent has been validated
         *
         * @param compiler the XSLT compiler, in case more components need to be added to the pool. May be null.
         * @return true if the component has been validated
         */

        /*@Override*/
        public override bool validate(SchemaCompiler compiler)
        {
            if (!isValidationNeeded())
            {
                return true;
            }
            setValidationStatus(SchemaValidationStatus.VALIDATING);
            // Only types with a fingerprint of 1023 or more have their base type checked here.
            // Types below that are marked VALIDATED straight away.
            if (getFingerprint() >= 1023)
            {
                SchemaType st = getBaseType();
                if (st == null)
                {
                    // non-built-in subtypes of xs:anySimpleType can occur as targets for xsl:import-schema. Patch
                    // them up as if they were derived from xs:anySimpleType
                    TypeReference baseTypeReference = new TypeReference(StandardNames.XS_ANY_SIMPLE_TYPE, getConfiguration(), this);
                    baseTypeReference.setTarget(AnySimpleType.getInstance());
                    setBaseTypeReference(baseTypeReference);
                }
                else if (st is UserSimpleType)
                {
                    ((UserSimpleType)st).validate(compiler);
                }
                else if (!st.isSimpleType())
                {
                    compiler.error("The base type of the simple type " + getDescription() + " is not a simple type", this);
                    setValidationStatus(SchemaValidationStatus.INVALID);
                    return false;
                }
            }
            setValidationStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }

        /**
         * Perform static analysis of an expression that yields the typed value of nodes having this
         * simple type. This may be used to infer properties of the nodes being atomized.
         *
         * @param expression the expression that delivers the content of element or attribute nodes
         * @param kind       the node kind (element or attribute)
         */

        public override void analyzeContentExpression(/*@NotNull*/ Expression expression, int kind)
        {
            BuiltInAtomicType.analyzeContentExpression(this, expression, kind);
        }

        /**
         * Get the typed value of a node that is annotated with this schema type.
         *
         * @param node The node whose typed value is required
         * @return the typed value. This will either be an instance of {@link AtomicValue},
         *         or a SequenceIterator over a sequence of AtomicValues.
         * @throws XPathException if atomization is not allowed for this node, for example if it
         *                        has element-only content.
         */

        /*@NotNull*/
        /*@Override*/
        public override AtomicSequence atomize(NodeInfo node)
        {
            // A nilled element has an empty typed value, so its content is never parsed.
            if (node.isNilled())
            {
                return EmptyAtomicSequence.getInstance();
            }
            try
            {
                NamespaceResolver resolver = null;
                if (isNamespaceSensitive())
                {
                    // An attribute takes the in-scope namespaces of its parent element, which is
                    // where its namespace bindings are held.
                    resolver = node.getNodeKind() == Saxon.Hej.type.Type.ELEMENT ? node.getAllNamespaces() : node.getParent().getAllNamespaces();
                }
                // The content is re-parsed with the configuration's rules. A node annotated with
                // this type is expected to parse without error, so a validation error is reported
                // as an internal XPathException.
                return getTypedValue(node.getUnicodeStringValue(), resolver, getConfiguration().getConversionRules());
            }
            catch (ValidationException err)
            {
                // should not happen
                throw new XPathException("Internal error: value doesn't match its type annotation. " + err.Message);
            }
        }

        /*@Nullable*/
        public static string isTypeDerivationOK(/*@NotNull*/ SimpleType d, /*@NotNull*/ SchemaType b, int derivation)
        {
            if (d == b)
            {
                return null;
            }
            if ((derivation & SchemaType.DERIVATION_RESTRICTION) != 0)
            {
                return "Simple type derivation is not OK: 'restriction' is in the set of disallowed derivations";
            }

            SchemaType base1 = d.getBaseType();
            if (base1 != null && !base1.allowsDerivation(SchemaType.DERIVATION_RESTRICTION))
            {
                return "Simple type derivation is not OK: the base type of type " + d.getDescription() +
                        " does not allow derivation by restriction";
            }

            // Fingerprints are compared as well as references, so two distinct objects for the
            // same named type count as equal.
            if (base1 == b || base1.getFingerprint() == b.getFingerprint())
            {
                return null;
            }

            // Check derivation between complex and simple types, using XSLT rules

            string message = null;

            // A chain that reaches xs:anyType ends the recursive climb. The checks below then
            // decide the result.
            if (base1 != AnyType.getInstance())
            {
                if (base1 is SimpleType)
                {
                    message = isTypeDerivationOK((SimpleType)base1, b, derivation);
                    if (message == null)
                    {
                        return null;
                    }
                }
                else
                {
                    try
                    {
                        UserComplexType.checkTypeDerivation((ComplexType)base1, b, derivation);
                        return null;
                    }
                    catch (SchemaException e)
                    {
                        message = e.Message;
                    }
                }
            }

            // A list or union type always derives from xs:anySimpleType, whatever its base chain
            // holds.
            if (d.isListType() || d.isUnionType())
            {
                if (b == AnySimpleType.getInstance())
                {
                    return null;
                }
            }

            // For unions, try checking this type against each of the member types of the union

            if (b.isSimpleType() && ((SimpleType)b).isUnionType() && b != ErrorType.getInstance() &&
                    ((UserUnionType)b).getExtendedFacetList().Count == 0)
            {
                foreach (TypeReference tr in ((UserUnionType)b).getMemberTypeReferences())
                {
                    SimpleType st = (SimpleType)tr.getTarget();
                    message = isTypeDerivationOK(d, st, derivation);
                    if (message == null)
                    {
                        return null;
                    }
                }
            }

            return "The type " + d.getDescription() + " is not validly derived from the type " + b.getDescription() +
                    (message == null || message.Contains(" is not validly derived from the type ") ? "" : ". " + message);
        }

        /*@NotNull*/
        public IList<Facet> getLocalFacetList()
        {
            return facetList;
        }

        /**
         * Preprocess a value according to the pre-processing facets (a no-op for all types except xs:NOTATION)
         *
         * @param input the supplied input value
         * @return the preprocessed value
         */

        public UnicodeString preprocess(UnicodeString input)
        {
            // Preprocess facets run in merged-list order, with local facets first and then
            // inherited ones. Each one receives the output of the one before.
            foreach (Facet f in getExtendedFacetList())
            {
                if (f is PreprocessFacet)
                {
                    input = ((PreprocessFacet)f).preprocess(input);
                }
            }
            return input;
        }

        /**
         * Postprocess a value according to the pre-processing facets (a no-op for all types except xs:NOTATION)
         *
         * @param input the supplied input value
         * @return the preprocessed value
         */

        public UnicodeString postprocess(UnicodeString input)
        {
            foreach (Facet f in getExtendedFacetList())
            {
                if (f is PreprocessFacet)
                {
                    input = ((PreprocessFacet)f).postprocess(input);
                }
            }
            return input;
        }

        /*@Nullable*/
        public ValidationFailure checkAgainstFacets(/*@NotNull*/ AtomicSequence primitiveValue, /*@Nullable*/
                UnicodeString lexicalValue, /*@NotNull*/ IList<Facet> facets, /*@NotNull*/ ConversionRules rules)
        {

            // The character value for pattern tests is worked out at most once per call and shared
            // by all pattern facets. It uses the whitespace-normalized lexical form when one is
            // given, and otherwise the string value of the typed value.
            UnicodeString charVal = null;
            // Facets are tested in list order, and the first one that fails is returned as the
            // failure. A null result means every facet passed, and an empty facet list also gives
            // null.
            foreach (Facet facet in facets)
            {
                if (facet is PatternFacet)
                {
                    if (charVal == null)
                    {
                        if (lexicalValue == null)
                        {
                            charVal = primitiveValue.getUnicodeStringValue();
                        }
                        else
                        {
                            charVal = applyWhitespaceNormalization(lexicalValue);
                        }
                    }
                    if (facet.testAtomicValue(new StringValue(charVal)))
                    {
                        continue;
                    }
                    return makeValidationFailure(primitiveValue, this, facet);
                }
                else if (facet is AssertionFacet)
                {
                    // A single atomic value and a list value are tested through different facet
                    // methods, so length-type facets can count list items instead of characters.
                    if (primitiveValue is AtomicValue)
                    {
                        AtomicValue av = (AtomicValue)primitiveValue;
                        if (((AssertionFacet)facet).testAtomicValue(av, rules))
                        {
                            continue;
                        }
                        return makeValidationFailure(av, this, facet);
                    }
                    else
                    {
                        if (((AssertionFacet)facet).testListValue(primitiveValue, rules))
                        {
                            continue;
                        }
                        return makeValidationFailure(primitiveValue, this, facet);
                    }
                }
                else
                {
                    if (primitiveValue is AtomicValue)
                    {
                        AtomicValue av = (AtomicValue)primitiveValue;
                        if (facet.testAtomicValue(av))
                        {
                            continue;
                        }
                        return makeValidationFailure(av, this, facet);
                    }
                    else
                    {
                        if (facet.testListValue(primitiveValue))
                        {
                            continue;
                        }
                        return makeValidationFailure(primitiveValue, this, facet);
                    }
                }
            }
            return null;
        }

        /*@NotNull*/
        public static ValidationFailure makeValidationFailure(/*@NotNull*/ AtomicSequence primitiveValue, /*@NotNull*/ SimpleType type, /*@NotNull*/ Facet f)
        {
            // Example: the value is shown cut to at most 30 characters. A facet with a null value
            // leaves out the part that quotes it.
            string message = "Value " + Err.wrap(displayValue(primitiveValue), Err.VALUE) +
                    " contravenes the " + f.getName() + " facet " +
                    (f.getValue() == null ? "" : Err.wrap(f.getValue(), Err.VALUE) + " ") + "of the type " + type.getDescription();
            if (f.getMessage() != null)
            {
                message += ". " + f.getMessage();
            }
            ValidationFailure ve = new ValidationFailure(message);
            // The error code FORG0001 is the same one used when a cast fails because of an invalid
            // value.
            ve.setConstraintReference(2, f.getConstraintName(), "1");
            ve.setErrorCode("FORG0001");
            return ve;
        }

        /*@NotNull*/
        private static String displayValue(/*@NotNull*/ AtomicSequence primitiveValue)
        {
            string s = primitiveValue.getUnicodeStringValue().ToString();
            // Example: a 40-character value is shown as its first 30 characters followed by "...".
            if (s.Length > 30)
            {
                s = s.Substring(0, 30) + "...";
            }
            return s;
        }

        public override void elaborate(SchemaCompiler compiler)
        {
            // Only a type that is already validated is elaborated. The base type is elaborated
            // first so that its facets are merged before this type inherits them.
            if (getValidationStatus() == SchemaValidationStatus.VALIDATED)
            {

                if (getBaseType() is UserSchemaComponent)
                {
                    ((UserSchemaComponent)getBaseType()).elaborate(compiler);
                }

                foreach (Facet f in facetList)
                {
                    if (f is ValueRangeFacet)
                    {
                        ((ValueRangeFacet)f).convertToTargetType(((SimpleType)getBuiltInBaseType()), getConfiguration());
                    }
                }

                mergeEnumerationFacets(compiler);

                setValidationStatus(SchemaValidationStatus.VALIDATED);
            }
        }

        public abstract bool isNamespaceSensitive();

        public abstract AtomicSequence getTypedValue(/*@NotNull*/ UnicodeString value, /*@Nullable*/ NamespaceResolver resolver, /*@NotNull*/ ConversionRules rules);

        /*@Nullable*/
        public abstract ValidationFailure validateContent(/*@NotNull*/ UnicodeString value, /*@Nullable*/ NamespaceResolver resolver, /*@NotNull*/ ConversionRules rules);

        public virtual void serialize(/*@NotNull*/ SchemaModelSerializer serializer)
        {
            string id = serializer.getId(this, true);

            serializer.startElement("simpleType");
            serializer.emitAttribute("id", id);
            if (!isAnonymousType())
            {
                serializer.emitAttribute("name", getName());
                if (getTargetNamespace().Length != 0)
                {
                    serializer.emitAttribute("targetNamespace", getTargetNamespace());
                }
            }
            serializer.emitAttribute("base", serializer.getTypeLink(getBaseType()));
            // Example: with the restriction and union bits set, the final attribute is written as
            // "restriction union". The extension bit is not written here.
            int finalValue = getFinalProhibitions();
            if (finalValue != 0)
            {
                string s = "";
                if ((finalValue & SchemaType.DERIVATION_RESTRICTION) != 0)
                {
                    s = "restriction";
                }
                if ((finalValue & SchemaType.DERIVATION_LIST) != 0)
                {
                    s += (s.Length == 0 ? "" : " ") + "list";
                }
                if ((finalValue & SchemaType.DERIVATION_UNION) != 0)
                {
                    s += (s.Length == 0 ? "" : " ") + "union";
                }
                serializer.emitAttribute("final", s);
            }
            serializeVariety(serializer);
            bool done = false;
            // Only the first EnumerationFacetSet in the merged list is written, so no duplicate
            // enumeration set is emitted.
            foreach (Facet f in getExtendedFacetList())
            {
                if (f is EnumerationFacetSet)
                {
                    if (done)
                    { // avoid duplicates
                        continue;
                    }
                    else
                    {
                        done = true;
                    }
                }
                f.serializeFacet(serializer);
            }
            serializer.endElement();
        }

        /*@Nullable*/
        public override Function getComponentAsFunction()
        {
            return getComponentAsFunction(this);
        }

        /*@Nullable*/
        public static Function getComponentAsFunction(/*@NotNull*/ SimpleType type)
        {
            Callable callable = new CallableDelegate((context, arguments) => {
                // The first argument names the property, and any name not listed here returns an
                // empty sequence.
                string propertyName = arguments[0].head().getStringValue();
                switch (propertyName)
                {
                    case "class":
                        return StringValue.bmp("Simple Type Definition");
                    case "implementation":
                        return new ObjectValue<SimpleType>(type);
                    case "name":
                        if (type.isAnonymousType())
                        {
                            return EmptySequence.getInstance();
                        }
                        else
                        {
                            return new StringValue(type.getName(), BuiltInAtomicType.NCNAME);
                        }
                    case "target namespace":
                        if (type.isAnonymousType())
                        {
                            return EmptySequence.getInstance();
                        }
                        else
                        {
                            return new AnyURIValue(type.getTargetNamespace());
                        }
                    case "final":
                        IList<AtomicValue> finalMembers = new List<AtomicValue>();
                        int finalValue = type.getFinalProhibitions();
                        if ((finalValue & SchemaType.DERIVATION_RESTRICTION) != 0)
                        {
                            finalMembers.Add(StringValue.bmp("restriction"));
                        }
                        if ((finalValue & SchemaType.DERIVATION_EXTENSION) != 0)
                        {
                            finalMembers.Add(StringValue.bmp("extension"));
                        }
                        if ((finalValue & SchemaType.DERIVATION_LIST) != 0)
                        {
                            finalMembers.Add(StringValue.bmp("list"));
                        }
                        if ((finalValue & SchemaType.DERIVATION_UNION) != 0)
                        {
                            finalMembers.Add(StringValue.bmp("union"));
                        }
                        return new AtomicArray(finalMembers);
                    case "context":
                        if (type.isAnonymousType())
                        {
                            // Only an anonymous type reports a context. The cast means this
                            // property expects a UserSimpleType in that case.
                            SchemaComponent container = ((UserSimpleType)type).getContextComponent();
                            if (container == null)
                            {
                                return EmptySequence.getInstance();
                            }
                            else
                            {
                                return container.getComponentAsFunction();
                            }
                        }
                        else
                        {
                            return EmptySequence.getInstance();
                        }
                    case "base type definition":
                        return type.getBaseType().getComponentAsFunction();
                    case "facets":
                        if (type is UserSimpleType)
                        {
                            IList<Item> members = new List<Item>();
                            IList<Facet> facets = ((UserSimpleType)type).getExtendedFacetList();
                            foreach (Facet facet in facets)
                            {
                                members.Add(facet.getFacetAsFunctionItem());
                            }
                            return SequenceExtent.makeSequenceExtent<Item>(members);
                        }
                        else if (type is BuiltInAtomicType)
                        {
                            IList<Facet> facets = getExtendedFacetList((BuiltInAtomicType)type, context.getConfiguration());
                            IList<Item> members = new List<Item>();
                            foreach (Facet facet in facets)
                            {
                                members.Add(facet.getFacetAsFunctionItem());
                            }
                            return SequenceExtent.makeSequenceExtent<Item>(members);
                        }
                        else
                        {
                            return EmptySequence.getInstance();
                        }
                    case "fundamental facets":
                        return EmptySequence.getInstance();
                    case "variety":
                        string variety = "atomic";
                        if (type.isListType())
                        {
                            variety = "list";
                        }
                        else if (type.isUnionType())
                        {
                            variety = "union";
                        }
                        return new StringValue(variety);
                    case "primitive type definition":
                        // Returns empty for xs:anyAtomicType and for types that are not atomic.
                        // Any other atomic type reports its primitive type.
                        if (type == BuiltInAtomicType.ANY_ATOMIC || !type.isAtomicType())
                        {
                            return EmptySequence.getInstance();
                        }
                        else
                        {
                            return getComponentAsFunction((SimpleType)((AtomicType)type).getPrimitiveItemType());
                        }
                    case "item type definition":
                        if (type.isListType())
                        {
                            return ((ListType)type).getItemType().getComponentAsFunction();
                        }
                        else
                        {
                            return EmptySequence.getInstance();
                        }
                    case "member type definitions":
                        if (type.isUnionType())
                        {
                            IList<Item> members = new List<Item>();
                            IList<TypeReference> memberTypes = ((UserUnionType)type).getMemberTypeReferences();
                            foreach (TypeReference tr in memberTypes)
                            {
                                members.Add(tr.getTarget().getComponentAsFunction());
                            }
                            return SequenceExtent.makeSequenceExtent<Item>(members);
                        }
                        else
                        {
                            return EmptySequence.getInstance();
                        }
                    default:
                        return EmptySequence.getInstance();
                }
            }
            );
            // The function takes one argument, the property name.
            return new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }

        private static IList<Facet> getExtendedFacetList(/*@NotNull*/ BuiltInAtomicType type, Configuration config)
        {
            // Builds, on every call, the facets that a built-in atomic type carries implicitly:
            // integer bounds, string patterns, duration patterns, or a required timezone. Any
            // other built-in type gets an empty list.
            IList<Facet> facetList = new List<Facet>(4);
            int primType = type.getPrimitiveType();
            int typeFingerprint = type.getFingerprint();
            if (primType == StandardNames.XS_INTEGER)
            {
                IntegerValue min = IntegerValue.getMinInclusive(type);
                if (min != null)
                {
                    MinInclusiveFacet mif = new MinInclusiveFacet();
                    mif.setRequiredValue(min);
                    facetList.Add(mif);
                }
                IntegerValue max = IntegerValue.getMaxInclusive(type);
                if (max != null)
                {
                    MaxInclusiveFacet maf = new MaxInclusiveFacet();
                    maf.setRequiredValue(max);
                    facetList.Add(maf);
                }
            }
            else if (primType == StandardNames.XS_STRING)
            {
                switch (typeFingerprint)
                {
                    case StandardNames.XS_LANGUAGE:
                        PatternFacet pf = new PatternFacet(config);
                        pf.setValue("[a-zA-Z]{1,8}(-[a-zA-Z0-9]{1,8})*");
                        facetList.Add(pf);
                        break;
                    case StandardNames.XS_NMTOKEN:
                        PatternFacet pf1 = new PatternFacet(config);
                        pf1.setValue("\\c+");
                        facetList.Add(pf1);
                        break;
                    case StandardNames.XS_NAME:
                        PatternFacet pf2 = new PatternFacet(config);
                        pf2.setValue("\\i\\c+");
                        facetList.Add(pf2);
                        break;
                    // These four types get two patterns, and a value must satisfy both.
                    case StandardNames.XS_NCNAME:
                    case StandardNames.XS_ID:
                    case StandardNames.XS_IDREF:
                    case StandardNames.XS_ENTITY:
                        PatternFacet pf3 = new PatternFacet(config);
                        pf3.setValue("\\i\\c+");
                        facetList.Add(pf3);
                        pf3 = new PatternFacet(config);
                        pf3.setValue("[\\i-[:]][\\c-[:]]*");
                        facetList.Add(pf3);
                        break;
                }
            }
            else if (typeFingerprint == StandardNames.XS_DAY_TIME_DURATION)
            {
                PatternFacet pf = new PatternFacet(config);
                pf.setValue("[^YM]*(T.*)?");
                facetList.Add(pf);

            }
            else if (typeFingerprint == StandardNames.XS_YEAR_MONTH_DURATION)
            {
                PatternFacet pf = new PatternFacet(config);
                pf.setValue("[^DT]*");
                facetList.Add(pf);

            }
            else if (typeFingerprint == StandardNames.XS_DATE_TIME_STAMP)
            {
                ExplicitTimezoneFacet etf = new ExplicitTimezoneFacet();
                try
                {
                    // Values of xs:dateTimeStamp must carry a timezone, which this facet requires.
                    etf.setValue("required");
                }
                catch (SchemaException err)
                {
                    // The literal "required" is expected always to be accepted, so a failure here
                    // is raised as an assertion error instead of a schema error.
                    throw new Saxon.Ejava.lang.AssertionError(err);
                }
                facetList.Add(etf);
            }
            return facetList;
        }
    }
}
