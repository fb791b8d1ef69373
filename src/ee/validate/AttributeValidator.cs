/*
 * Validates the attributes of an element start tag against the attribute uses and attribute
 * wildcard of a complex type, and chooses a child validator for elements matched by an element
 * wildcard. setAttributeGroup must run before validateAttributes, because it loads the declared
 * uses, the name-to-slot counter map and the found array. validateAttributes makes two passes. The
 * first resolves each incoming attribute to a declaration, either directly or through the
 * wildcard, then checks its value and any fixed constraint and annotates it. The second looks for
 * missing required attributes and adds defaulted ones, registering new namespace bindings where
 * needed. startElement resets the per-element ID count, and processWildcardTerm acts on the
 * wildcard's processContents mode.
 */
using System;
using System.Collections.Generic;
using Saxon.Eej.ee.schema;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using AttributeLocation = Saxon.Hej.tree.AttributeLocation;

namespace Saxon.Eej.ee.validate
{
	/// <summary>
	/// Receiver for element nodes that handles validation of the element start tag, including
	/// validation of attributes.
	/// </summary>

	public abstract class AttributeValidator : ContentValidator
    {

        /*@Nullable*/
        private IntHashMap<AttributeUse> declaredAttributes;
        /*@Nullable*/
        private IntToIntMap attributeCounterMap; // name code -> ordinal position in array
        /// <summary>
        /// One flag per slot of the counter map. validateAttributes sets a slot when a declared,
        /// non-prohibited attribute appears, then reads the flags to find missing required
        /// attributes and to decide which defaults to add.
        /// </summary>
        private bool[] found;
        /*@Nullable*/
        private AttributeWildcard attributeWildcard;
        /// <summary>
        /// Number of attributes on the current element whose type has xs:ID as its built-in base.
        /// startElement sets it back to zero.
        /// </summary>
        private int idAttributes = 0;

        /// <summary>
        /// Create an AttributeValidator
        /// </summary>
        /// <param name="next">the next receiver in the pipeline</param>
        public AttributeValidator(Receiver next) : base(next)
        {
        }

        /// <summary>
        /// Set the schema type that this pipeline stage operates against
        /// </summary>
        /// <param name="attributeGroup">the attribute group containing the attribute declarations of the
        /// elements of this document.</param>
        public void setAttributeGroup(AttributeGroupDecl attributeGroup)
        {
            // A null group leaves every field null. validateAttributes then reports each attribute
            // outside the four ignored xsi names as not allowed, and skips the missing-attribute
            // pass.
            if (attributeGroup != null)
            {
                attributeWildcard = attributeGroup.getAttributeWildcard(null);
                declaredAttributes = attributeGroup.getDeclaredAttributes();
                attributeCounterMap = attributeGroup.getCounterMap();
                // The array is sized from the counter map, so any ordinal the map returns, other
                // than its default value, is a valid index.
                found = new bool[attributeCounterMap.size()];
            }
        }

        /*@NotNull*/
        public override AttributeMap validateAttributes(/*@NotNull*/ AttributeMap @in, IList<NamespaceBinding> additionalNamespaces)
        {
            // Kept for the later check of whether parse options ask for attribute defaults to be
            // expanded.
            PipelineConfiguration pipe = getPipelineConfiguration();
            // The result is rebuilt from an empty map, keeping the map returned by each put. Every
            // incoming attribute is added once, valid or not, and defaults are added after it.
            AttributeMap newatts = EmptyAttributeMap.getInstance();
            foreach (AttributeInfo att in @in)
            {
                NodeName attName = att.getNodeName();
                string value = att.getValue();
                Location attLocationId = att.getLocation();
                SimpleType attType = att.getType();
                int properties = att.getProperties();
                // The NamePool fingerprint is the integer key used for declaredAttributes, for the
                // counter map and for comparisons with StandardNames constants.
                int fingerprint = att.getNodeName().obtainFingerprint(getNamePool());

                    // If the attribute is xsi:nil, handle it specially

                    SimpleType annotation = attType;
                    // xsi:nil is processed before the declaration lookup and then still goes
                    // through it. If undeclared, it falls into the ignored xsi names below.
                    if (fingerprint == StandardNames.XSI_NIL)
                    {
                        // A disallowed xsi:nil is reported, but the code goes on. Because
                        // DISALLOWED is not IGNORED, nilled can still be set by a true value.
                        if (getNillability() == Nillability.DISALLOWED)
                        {
                            reportNotNillable(attName, attLocationId);
                        }
                        // Trimmed first, so " true " counts. Only "true" or "1" set nilled, and
                        // any other value leaves it unchanged.
                        string normNil = Whitespace.trim(value);
                        if (getNillability() != Nillability.IGNORED)
                        {
                            if (normNil.Equals("true") || normNil.Equals("1"))
                            {
                                nilled = true;
                            }
                        }
                    }

                    // Find the attribute declaration

                    AttributeUse use = declaredAttributes == null ? null : declaredAttributes.get(fingerprint);
                    AttributeDecl decl = null;
                    // A prohibited use takes the same path as an undeclared attribute: ignored xsi
                    // name, wildcard, or not allowed.
                    if (use != null && !use.isProhibited())
                    {
                        decl = (AttributeDecl)use.getTarget();
                        int index = attributeCounterMap.get(fingerprint);
                        // When the name has no slot, the counter map returns its default value.
                        // The guard keeps that value from being used as an index.
                        if (index != attributeCounterMap.getDefaultValue())
                        {
                            found[index] = true;
                        }
                    }
                    else
                    {
                        // xsi:type, xsi:nil, xsi:schemaLocation and xsi:noNamespaceSchemaLocation
                        // are accepted without a declaration. decl stays null, so they pass
                        // through with their incoming type.
                        bool ignore = false;
                        if (attName.getURI().Equals(NamespaceConstant.SCHEMA_INSTANCE))
                        {
                            if (fingerprint == StandardNames.XSI_TYPE ||
                                    fingerprint == StandardNames.XSI_NIL ||
                                    fingerprint == StandardNames.XSI_SCHEMA_LOCATION ||
                                    fingerprint == StandardNames.XSI_NO_NAMESPACE_SCHEMA_LOCATION)
                            {
                                ignore = true;
                            }
                        }
                        if (!ignore)
                        {
                            if (attributeWildcard != null)
                            {
                                // After reporting a non-matching attribute, this method carries on
                                // once the report call returns. It may then still look the
                                // attribute up as a global declaration.
                                if (!attributeWildcard.getWildcard().matches(attName, false,
                                        getConfiguration(), null))
                                {
                                    attributeDoesNotMatchWildcard(attName, attLocationId);
                                }
                                // skip leaves decl null, so the value is not checked. lax uses a
                                // global declaration if one exists. strict reports an error when
                                // no global declaration is found.
                                string processMode = attributeWildcard.getWildcard().getProcessContents();
                                if (!processMode.Equals("skip"))
                                {
                                    // try to locate a global attribute declaration for the attribute
                                    decl = (AttributeDecl)
                                            getConfiguration().getAttributeDeclaration(attName.getStructuredQName());
                                    if (decl == null && processMode.Equals("strict"))
                                    {
                                        noAttributeDeclarationAvailable(attName, attLocationId);
                                    }
                                }
                            }
                            else
                            {
                                attributeIsNotAllowed(attName, attLocationId);
                            }
                        }
                    }

                    // decl comes either from the attribute use or from the global lookup made
                    // under the wildcard.
                    if (decl != null)
                    {
                        SimpleType attributeType = decl.getSimpleType();
                        // Recorded for getMostRecentAttributeType before the value is checked, so
                        // it is set even when validation then fails.
                        latestAttributeType = attributeType;

                        // Testing the built-in base type counts user types derived from xs:ID as
                        // well. The error fires only when the count reaches exactly 2 and the XSD
                        // version is 10, so a third ID attribute is not reported again.
                        if (attributeType.getBuiltInBaseType().getFingerprint() == StandardNames.XS_ID)
                        {
                            idAttributes++;
                            if (idAttributes == 2 && getConfiguration().getXsdVersion() == 10)
                            {
                                multipleIdAttributes(attName, attLocationId);
                            }
                        }

                        // Matches only xs:NOTATION itself. A subtype with an enumeration has its
                        // own fingerprint and passes.
                        if (attributeType.getFingerprint() == StandardNames.XS_NOTATION)
                        {
                            notationIsAbstract(attLocationId);
                        }

                        // Validated with the element's namespace resolver, so prefixes in
                        // namespace-sensitive values resolve against the instance context.
                        ValidationFailure vf = attributeType.validateContent(
                                StringView.of(value).tidy(), getNamespaceResolver(), getConfiguration().getConversionRules());
                        if (vf != null)
                        {
                            // On failure, annotation keeps the incoming type and the fixed-value
                            // checks are skipped.
                            vf.setConstraintReference(2, "cvc-complex-type", "3");
                            Location loc = makeAttributeLocation(attName, attLocationId);
                            reportValidationError(vf, false, loc);
                            // carry on without doing the checks on a fixed value
                        }
                        else
                        {

                            // if the declaration has a fixed value constraint, check that the supplied value matches the fixed value.
                            // In the case of namespace-sensitive types, it would be more helpful to compare the normalized values,
                            // but our rule is that the supplied value and the fixed value in the attribute declaration must be equal
                            // in raw form

                            if (attributeType is UserAtomicType)
                            {
                                // From here on, the string returned by getSharedInstance is what
                                // gets compared, stored and passed to the inheritor.
                                value = ((UserAtomicType)attributeType).getSharedInstance(value);
                            }
                            annotation = attributeType;
                            // Both the use-level and the declaration-level fixed constraints are
                            // tested. A mismatch with either gives one report.
                            bool mismatch = false;
                            if (use != null && use.getFixedValueConstraint() != null)
                            {
                                mismatch = !use.getFixedValueConstraint().testFixedValue(
                                        getConfiguration(), StringView.of(value).tidy(), attributeType, getNamespaceResolver());
                            }
                            if (decl.getFixedValueConstraint() != null)
                            {
                                mismatch = mismatch || !decl.getFixedValueConstraint().testFixedValue(
                                        getConfiguration(), StringView.of(value).tidy(), attributeType, getNamespaceResolver());
                            }
                            if (mismatch)
                            {
                                mismatchWithFixedValue(attName, value, attLocationId, use, decl);
                            }
                        }

                    }
                    // When a use exists, only its inheritability counts. The declaration's is used
                    // only for attributes with no use, such as those matched through the wildcard.
                    if ((use != null && use.isInheritable()) || (use == null && decl != null && decl.isInheritable()))
                    {
                        getAttributeInheritor().
                                notifyInheritableAttribute(attName, value, attLocationId, properties);
                    }
                    // Added whether or not it validated. annotation is the declared type only when
                    // the value passed.
                    newatts = newatts.put(new AttributeInfo(attName, annotation, value, attLocationId, properties));
            }

            // Look for required attributes that were missing
            if (declaredAttributes != null)
            {
                // Second pass: every declared fingerprint not marked in found either raises a
                // required-attribute error or may yield a default.
                IntIterator iter = declaredAttributes.keyIterator();
                while (iter.hasNext())
                {
                    int fp = iter.next();
                    // Each declared fingerprint is used to index found directly through the
                    // counter map's result.
                    int index = attributeCounterMap.get(fp);
                    if (!found[index])
                    {
                        AttributeUse use = (AttributeUse)declaredAttributes.get(fp);
                        if (use.isRequired())
                        {
                            // The missing attribute is named in EQName form, and the error is
                            // reported at the element's location, as there is no attribute to
                            // point at.
                            string expandedName = (use.getTargetComponentName()).getEQName();
                            ValidationFailure ve = new ValidationFailure(
                                    "Required attribute " + Err.wrap(expandedName, Err.ATTRIBUTE) + " is missing on " + getContainingElementName());
                            ve.setConstraintReference(1, "cvc-complex-type", "4");
                            ve.setSchemaType(getSchemaType());
                            reportValidationError(ve, true, getContainingElementLocationId());
                        }
                        else
                        {
                            // Defaults are added only when the pipeline's parse options ask for
                            // attribute defaults to be expanded.
                            if (pipe.getParseOptions().isExpandAttributeDefaults())
                            {
                                // A default value is preferred. The fixed value is used only when
                                // there is no default, and if neither exists nothing is added.
                                UnicodeString @fixed = use.getUnderlyingDefaultValue();
                                if (@fixed == null)
                                {
                                    AtomicSequence unTyped = use.getUnderlyingFixedValue();
                                    @fixed = unTyped == null ? null : unTyped.getUnicodeStringValue();
                                }
                                if (@fixed != null)
                                {
                                    // A namespace-sensitive default, such as a QName, is checked
                                    // again against the namespaces in scope on this instance
                                    // element, because its prefixes resolve there.
                                    if (use.getAttributeDeclaration().getSimpleType().isNamespaceSensitive())
                                    {
                                        checkNamespaceSensitiveDefaultValue(use, @fixed);
                                    }

                                    // add the defaulted attribute to the tree

                                    NamePool pool = getNamePool();
                                    string uri = use.getTargetComponentName().getURI();
                                    string selectedPrefix = null;
                                    // An attribute in no namespace must be unprefixed, so the
                                    // empty prefix is used.
                                    if (uri.Length == 0)
                                    {
                                        selectedPrefix = "";
                                    }
                                    else
                                    {
                                        NamespaceResolver resolver = getNamespaceResolver();
                                        using (IEnumerator<string> prefixIterator = resolver.iteratePrefixes())
                                        {
                                            while (prefixIterator.MoveNext())
                                            {
                                                string prefix = prefixIterator.Current;
                                                // The empty prefix is skipped because a default
                                                // namespace never applies to attributes. The first
                                                // other prefix bound to the URI is reused.
                                                if (!prefix.Equals("") && uri.Equals(resolver.getURIForPrefix(prefix, false)))
                                                {
                                                    selectedPrefix = prefix;
                                                    break;
                                                }
                                            }
                                        }

                                        // No usable binding exists. A prefix is taken from the
                                        // component name, then from the NamePool's suggestion,
                                        // then "ns". "1" is appended until the prefix is unbound
                                        // or bound to the same URI: if "ns" is taken, "ns1", then
                                        // "ns11".
                                        if (selectedPrefix == null)
                                        {
                                            // we need to add a namespace for this attribute
                                            selectedPrefix = use.getTargetComponentName().getPrefix();
                                            if (selectedPrefix.Length == 0)
                                            {
                                                selectedPrefix = pool.suggestPrefixForURI(uri);
                                            }
                                            if (selectedPrefix == null)
                                            {
                                                selectedPrefix = "ns";
                                            }
                                            while (true)
                                            {
                                                string existingUri = getNamespaceResolver().getURIForPrefix(selectedPrefix, false);
                                                if (existingUri == null || existingUri.Equals(uri))
                                                {
                                                    break;
                                                }
                                                selectedPrefix += "1";
                                            }
                                            // The new binding goes into the caller's list, which
                                            // this method changes so the caller can declare it on
                                            // the element.
                                            additionalNamespaces.Add(new NamespaceBinding(selectedPrefix, uri));
                                        }
                                    }

                                    // The defaulted attribute is built from fingerprint fp and the
                                    // chosen prefix. It carries the declared type, no location and
                                    // the DEFAULTED_ATTRIBUTE option.
                                    newatts = newatts.put(
                                            new AttributeInfo(
                                                    new CodedName(
                                                        fp, selectedPrefix, getNamePool()),
                                                    use.getAttributeDeclaration().getSimpleType(),
                                                    @fixed.ToString(),
                                                    Loc.NONE,
                                                    ReceiverOption.DEFAULTED_ATTRIBUTE));

                                }
                            }
                        }
                    }
                }
            }

            return newatts;

        }

        /// <summary>
        /// Checks a namespace-sensitive default against the current resolver. On failure it reports
        /// a generic message at the element's location.
        /// </summary>
        private void checkNamespaceSensitiveDefaultValue(AttributeUse use, UnicodeString value)
        {
            ValidationFailure vf = use.getAttributeDeclaration().getSimpleType().validateContent(
                    value, getNamespaceResolver(),
                    getConfiguration().getConversionRules());
            if (vf != null)
            {
                ValidationFailure err = new ValidationFailure(
                        "The namespace-sensitive default value is invalid in the namespace context where it is being used");
                err.setSchemaType(getSchemaType());
                reportValidationError(err, true, getContainingElementLocationId());
            }
        }

        /*@NotNull*/
        private Location makeAttributeLocation(NodeName attName, Location location)
        {
            // Ties an error to the containing element and the attribute's name as well as to the
            // attribute's own location.
            return new AttributeLocation(getContainingElement(), attName.getStructuredQName(), location);
        }

        /// <summary>
        /// Takes the fixed value from the use when there is one, otherwise from the declaration.
        /// The value is shown in the message only when it is an AtomicValue, so a null or
        /// multi-item value is left out of the text.
        /// </summary>
        private void mismatchWithFixedValue(NodeName attName, string value, Location location,
                                            AttributeUse use, /*@Nullable*/ AttributeDecl decl)
        {
            AtomicSequence fixedAtomic;
            if (use != null)
            {
                fixedAtomic = use.getUnderlyingFixedValue();
            }
            else
            {
                fixedAtomic = decl.getFixedValue();
            }
            ValidationFailure err = new ValidationFailure(
                    "The actual value " + Err.wrap(value, Err.VALUE) +
                            " of attribute " + Err.wrap(attName.getDisplayName(), Err.ATTRIBUTE) +
                            " does not match the required fixed value " +
                            (fixedAtomic is AtomicValue ? Err.wrap(fixedAtomic.getUnicodeStringValue(), Err.VALUE) : ""));
            err.setConstraintReference(1, "cvc-au", "0");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, false, makeAttributeLocation(attName, location));
        }

        /// <summary>
        /// Raised when a declared attribute type is exactly xs:NOTATION.
        /// </summary>
        private void notationIsAbstract(Location location)
        {
            ValidationFailure err = new ValidationFailure(
                    "Cannot validate against type xs:NOTATION (only against a subtype defining an enumeration of values)");
            err.setConstraintReference(1, "enumeration-required-notation", "0");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, false, location);
        }

        /// <summary>
        /// Reported at the location of the second ID attribute found on the element.
        /// </summary>
        private void multipleIdAttributes(NodeName attName, Location location)
        {
            ValidationFailure err = new ValidationFailure(
                    "Element has more than one ID attribute");
            err.setConstraintReference(1, "cvc-complex-type", "5");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, false, makeAttributeLocation(attName, location));
        }

        /// <summary>
        /// To build a hint, looks for a declared use with the same local name. The first such use
        /// gives its namespace, or says "no namespace" when the URI is empty.
        /// </summary>
        private void attributeIsNotAllowed(NodeName attName, Location location)
        {
            string namespaceMessage = "";
            if (declaredAttributes != null)
            {
                using (IEnumerator<AttributeUse> iterator = declaredAttributes.valueIterator())
                {
                    while (iterator.MoveNext())
                    {
                        AttributeUse use = iterator.Current;
                        if (use.getTargetComponentName().getLocalPart().Equals(attName.getLocalPart()))
                        {
                            string uri = use.getTargetComponentName().getURI();
                            if (uri.Length == 0)
                            {
                                namespaceMessage = " (it would be allowed in no namespace)";
                            }
                            else
                            {
                                namespaceMessage = " (it would be allowed in namespace " + uri + ")";
                            }
                            break;
                        }
                    }
                }
            }
            ValidationFailure err = new ValidationFailure(
                    "Attribute " + Err.wrap(attName.getDisplayName(), Err.ATTRIBUTE) + " is not allowed on " +
                            getContainingElementName() + namespaceMessage);
            err.setConstraintReference(1, "cvc-complex-type", "3");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, true, makeAttributeLocation(attName, location));
        }


        /// <summary>
        /// Reported when xsi:nil appears while the element's nillability is DISALLOWED.
        /// </summary>
        private void reportNotNillable(NodeName attName, Location location)
        {
            ValidationFailure err = new ValidationFailure(
                    "The element is not nillable, so xsi:nil must not be present");
            err.setConstraintReference(1, "cvc-elt", "3.1");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, true, makeAttributeLocation(attName, location));
        }

        /// <summary>
        /// Used under a strict wildcard when no global attribute declaration exists.
        /// </summary>
        private void noAttributeDeclarationAvailable(NodeName attName, Location location)
        {
            ValidationFailure err = new ValidationFailure(
                    "The <xs:anyAttribute> that matches attribute " + Err.wrap(attName.getDisplayName(), Err.ATTRIBUTE) +
                            " requires strict validation, but no attribute declaration is available");
            err.setConstraintReference(1, "cvc-wildcard", "2");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, false, makeAttributeLocation(attName, location));
        }

        /// <summary>
        /// The wildcard supplies its own reason for the non-match, which is appended to the
        /// message.
        /// </summary>
        private void attributeDoesNotMatchWildcard(NodeName attName, Location location)
        {
            string reason = attributeWildcard.getWildcard().reasonForNonMatch(
                    attName, false, getConfiguration(), null);
            ValidationFailure err = new ValidationFailure(
                    "Attribute " + Err.wrap(attName.getDisplayName(), Err.ATTRIBUTE) + " is not allowed on " +
                            getContainingElementName() + ". " + reason);
            err.setConstraintReference(1, "cvc-complex-type", "3.2.1");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, false, makeAttributeLocation(attName, location));
        }

        /// <summary>
        /// Get the most recent simple type to be used for validating an attribute
        /// </summary>
        /// <returns>the type</returns>
        public SimpleType getMostRecentAttributeType() {
            // Returns the last type recorded in validateAttributes, or null if no declared
            // attribute has been processed yet.
            return latestAttributeType;
        }

        internal SimpleType latestAttributeType = null;

        /// <summary>
        /// Notify the start of an element in the source document
        /// </summary>
        /// <param name="elemName">the name of the element node</param>
        /// <param name="type">the type annotation of the element node. May be null, but the parser should supply a type
        /// unless the type is unknown, in which case the validator will attempt to determine the type dynamically</param>
        /// <param name="attributes">the attributes of the element node</param>
        /// <param name="namespaces">the namespaces declared on this element</param>
        /// <param name="location">the location of the element node</param>
        /// <param name="properties">more information about the element node</param>
        public override void startElement(/*@NotNull*/ NodeName elemName, SchemaType type, AttributeMap attributes,
                                 /*@NotNull*/ NamespaceMap namespaces, Location location, int properties)
        {
            // Reset before anything else for the new element runs, so ID attributes are counted
            // per element.
            idAttributes = 0;
            // Called before the base class handles the new start tag.
            checkNoChildrenWhenNil(location);
            PipelineConfiguration pipe = getPipelineConfiguration();
            base.startElement(elemName, type, attributes, namespaces, location, properties);

            // If the element is locally invalid, each pending message is written to the next
            // receiver as a comment once base.startElement returns.
            if (locallyInvalid)
            {
                if (pendingMessages != null)
                {
                    foreach (string message in pendingMessages)
                    {
                        nextReceiver.comment(StringView.of(message), Loc.NONE, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Handle character data.
        /// </summary>
        /// <param name="chars">the character data</param>
        /// <param name="locationId">Location identifier for the location of the characters</param>
        /// <param name="properties">Bit-fields holding additional properties of the text node</param>
        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // The nil check runs before the text is forwarded unchanged.
            checkNoCharactersWhenNil(locationId);
            nextReceiver.characters(chars, locationId, properties);
        }

        /*@NotNull*/
        /// <summary>
        /// Method called when a particle of the schema corresponds to a wildcard in the instance document.
        /// This method constructs an instance validator to handle this part of the instance and validates it according
        /// to the rules of the specific mode in use
        /// </summary>
        /// <param name="card">The schema wildcard against which the element should be validated</param>
        /// <param name="elementName">The element name in the instance document</param>
        /// <param name="locationId">Location identifier for the location in the instance document</param>
        /// <returns>
        /// The SchemaType for the element in the instance document, determined by the schema processor
        /// </returns>
        protected internal SchemaType processWildcardTerm(/*@NotNull*/ Wildcard card, NodeName elementName, Location locationId)
        {
            SchemaType annotation;
            StructuredQName elementQName = elementName.getStructuredQName();
            int fp = elementName.getFingerprint();
            Configuration config = getConfiguration();
            PipelineConfiguration pipe = getPipelineConfiguration();
            string mode = card.getProcessContents();
            // An xsi:type from the validation context lets the element be validated even when
            // there is no element declaration.
            SchemaType explicitXsiType = getValidationContext().getXSIType();

            switch (mode)
            {
                case "strict":
                    // strict mode: use the global element declaration, otherwise the xsi:type.
                    // With neither, report an error and return AnyType at once, skipping the
                    // derivation check below.
                    ElementDecl elementDecl = (ElementDecl)getConfiguration().getElementDeclaration(fp);
                    if (elementDecl != null)
                    {
                        makeChildValidator(elementDecl, elementQName, locationId, 0);
                    }
                    else if (explicitXsiType != null)
                    {
                        makeChildValidator(null, elementQName, locationId, 0);
                    }
                    else
                    {
                        string msg = "No element declaration found for element " + Err.wrap(elementName.getDisplayName(), Err.ELEMENT);
                        if (getContainingElement() != null)
                        {
                            msg = "In content of " + getContainingElementName() + ": " + msg;
                        }
                        ValidationFailure failureInfo = new ValidationFailure(msg);
                        failureInfo.setConstraintReference(1, "cvc-wildcard", "2");
                        failureInfo.setSchemaType(getSchemaType());
                        reportValidationError(failureInfo, true, locationId);
                        return AnyType.getInstance();
                    }
                    // The code reads childValidator, relying on makeChildValidator to have set it.
                    childValidator.setContainingElement(elementQName, locationId);
                    annotation = childValidator.getAnnotation();
                    break;
                case "lax":
                    // lax mode: a declaration is handled as in strict. An xsi:type goes through
                    // makeValidator, and with neither, a LaxValidator is used with AnyType.
                    ElementDecl declaration = (ElementDecl)getConfiguration().getElementDeclaration(fp);
                    if (declaration != null)
                    {
                        makeChildValidator(declaration, elementQName, locationId, 0);
                        childValidator.setContainingElement(elementQName, locationId);
                        annotation = childValidator.getAnnotation();
                    }
                    else if (explicitXsiType != null)
                    {
                        // Only the first collected failure is reported. The element then gets a
                        // SkipValidator and AnyType.
                        IList<ValidationFailure> failures = new List<ValidationFailure>(1);
                        childValidator = makeValidator(
                                null, elementQName, locationId, getValidationContext(),
                                explicitXsiType, 0, pipe, getNextReceiver(), failures);
                        if (failures.Count != 0)
                        {
                            reportValidationError(failures[0], true, locationId);
                            childValidator = new SkipValidator(getNextReceiver());
                            annotation = AnyType.getInstance();
                        }
                        else
                        {
                            annotation = childValidator.getAnnotation();
                        }
                    }
                    else
                    {
                        childValidator = new LaxValidator(getNextReceiver());
                        childValidator.setValidationContext(getValidationContext());
                        childValidator.setContainingElement(elementQName, locationId);
                        annotation = AnyType.getInstance();
                    }
                    break;
                // skip and any unrecognised mode share this path, which uses a SkipValidator and
                // AnyType.
                case "skip":
                default:
                    annotation = AnyType.getInstance();
                    childValidator = new SkipValidator(getNextReceiver());
                    childValidator.setValidationContext(getValidationContext());
                    break;
            }

            // The derivation check applies to every child validator except SkipValidator,
            // LaxValidator included.
            if (!(childValidator is SkipValidator))
            {
                UserComplexType containingType = (UserComplexType)getSchemaType();
                // Runs only when the containing type's language version is not 10. The actual type
                // must then derive from the context-determined type of the element name.
                if (containingType.getLanguageVersion() != 10)
                {
                    SchemaType declaredType = containingType.getContextDeterminedTypeForElement(elementQName);
                    SchemaType actualType = childValidator.getSchemaType();
                    // If either type is null, the check is skipped.
                    if (declaredType != null && actualType != null)
                    {
                        try
                        {
                            // A SchemaException thrown here means the actual type is not derived
                            // from the declared one. It becomes a validation error, and its
                            // message is appended.
                            config.checkTypeDerivationIsOK(actualType, declaredType, 0);
                        }
                        catch (SchemaException e)
                        {
                            ValidationFailure failureInfo = new ValidationFailure(
                                    "The governing type (" + actualType.getDescription() +
                                            ") of the " + Err.wrap(elementName.getDisplayName(), Err.ELEMENT) +
                                            " element which matches against a wildcard is not substitutable " +
                                            "for the context-determined type of the element particle named " +
                                            elementName.getDisplayName() + " within the content model of type " +
                                            containingType.getDescription() + ". " + e.Message);
                            failureInfo.setConstraintReference(1, "cvc-complex-type", "5");
                            failureInfo.setSchemaType(getSchemaType());
                            reportValidationError(failureInfo, true, locationId);
                        }
                    }
                }
            }
            return annotation;
        }
    }
}
