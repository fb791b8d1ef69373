using System.Collections.Generic;
using Saxon.Eej.ee.validate;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Eej.config;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej;
using Saxon.Hej.type;
using Saxon.Hej.om;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.sxpath;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;



namespace Saxon.Eej.ee.schema {
    public class ElementDecl : SchemaStructure, UserSchemaComponent, SerializableSchemaComponent, ComponentWithValueConstraint, SchemaDeclaration, Term
    {
        public ElementDecl(EnterpriseConfiguration config, bool global, SourceLocator locator) {
            setLocator(locator);
            this.global = global;
            setConfiguration(config);
            constraintRefs = new List<IdentityConstraintReference>(3);
        }

        /**
     * Set the (numeric) identifier allocated to this component by the schema
     * document reader. This is primarily used in explain/export output to provide a unique
     * identifier to represent each component.
     */
        public override void setGeneratedId(string id) {
            generatedId = id;
        }

        public void setNamespaceResolver(NamespaceResolver resolver) {
            namespaceResolver = resolver;
        }

        public NamespaceResolver getNamespaceResolver() {
            return namespaceResolver;
        }

        /**
     * Save a reference to a constraint that is defined on this element.
     *
     * @param constraint the constraint
     */
        public void addIdentityConstraint(IdentityConstraintReference constraint) {
            if (constraint == null) {
                return;
            }
            constraintRefs.Add(constraint);
        }

        public void setContainingComplexType(UserComplexType type) {
            containingComplexType = type;
        }

        public void setContainingModelGroup(ModelGroupDefinition type) {
            containingModelGroup = type;
        }

        public int getBlock() {
            return block;
        }

        /**
     * Get the valueConstraint object for this element
     *
     * @return the constraint
     */
        public ValueConstraint getValueConstraint() {
            return valueConstraint;
        }

        public int getSubstitutionGroupExclusions() {
            return finalProhibitions;
        }

        /**
     * Check whether derivation using a particular method
     * (derivation/substitution/extension) is allowed on this element
     *
     * @param derivation the derivation method to be tested for
     * @return true if derivation using this method is allowed
     */
        public bool allowsDerivation(int derivation) {
            // Derivation is allowed only when none of the requested method's bits appear in the
            // final set. For example, final="extension" blocks extension but not restriction.
            return (finalProhibitions & derivation) == 0;
        }

        public UserComplexType getContainingComplexType() {
            return containingComplexType;
        }

        public ModelGroupDefinition getContainingModelGroup() {
            return containingModelGroup;
        }

        /*@Nullable*/


        public AtomicSequence getFixedValue() {
            ValueConstraint vc = getFixedValueConstraint();
            if (vc != null)  {
                return vc.getValue();
            } else {
                return null;
            }
        }

        public UnicodeString getFixedValueLexicalForm() {
            ValueConstraint vc = getFixedValueConstraint();
            if (vc != null) {
                return vc.getLexicalForm();
            } else {
                return null;
            }
        }

        /**
     * Get the identity constraints defined on this element
     *
     * @return a list of constraints (empty if there are no constraints)
     */
        public IList<IdentityConstraintReference> getIdentityConstraints() {
            return constraintRefs;
        }

        /**
     * Get the name of the element, as a QName. Note that Saxon does not do
     * namespace normalization, so this returns a lexical QName.
     *
     * @return the name of the schema declaration, as a QName. In the case of a
     *         namespace-qualified local element, this name may be chameleon.
     */
        public string getDisplayName() {
            return elementName.getDisplayName();
        }


        /**
     * Get the local part of the name of the element declaration
     *
     * @return the local part of the name, or "" if the element has no name (this will
     *         only be the case for an anonymous particle appearing within a content model,
     *         that is, an element declaration and all of its attributes and descendants).
     */
        public string getName() {
            return elementName.getLocalPart();
        }

        /**
     * Get the target namespace of this element declaration. This will be an empty
     * string for a local element not in any namespace, and in all other cases
     * will be the target namespace of the enclosing schema
     *
     * @return the target namespace
     */
        public string getTargetNamespace() {
            return targetNamespace;
        }

        /**
     * Get the type annotation of element instances according to this declaration,
     * as a fingerprint. Return -1 if no type annotation has been explicitly set;
     * in this case the effective type annotation is xs:untyped or (in the case of
     * substitution group members) the head of the substitution group.
     *
     * @return the fingerprint corresponding to the type annotation, for example StandardNames.XS_DECIMAL;
     *         or -1 if no type has been explicitly set.
     */
        public int getTypeFingerprint() {
            if (typeReference != null) {
                return typeReference.getTargetFingerprint();
            } else {
                return -1;
            }
        }

        /**
     * Get the type annotation of element instances according to this declaration.
     * This will be a SchemaType object, the specific type depending on whether the
     * type is built-in or user-defined, simple or complex.
     *
     * @return the declared type of the element. If no type has been explicitly set, or the
     *         type is unknown or invalid, returns AnyType.
     */
        public SchemaType getType() {
            if (typeReference != null) {
                // A simple type definition is replaced by its working type, and the reference is
                // updated in place so the swap happens only once.
                SchemaType st = (SchemaType)typeReference.getTarget();
                // Missing or invalid types fall back to xs:anyType, so callers always receive a
                // non-null type.
                if (st == null || st.getValidationStatus() == SchemaValidationStatus.INVALID) {
                    return AnyType.getInstance();
                }
                if (st is SimpleTypeDefinition) {
                    st = (SchemaType)((SimpleTypeDefinition)st).getWorkingType();
                    typeReference.setTarget(st);
                }
                return st;
            } else {
                return AnyType.getInstance();
            }
        }

        /// <summary>
        /// This returns a new set on each call, so callers can change it without affecting this
        /// declaration. It throws if an owner reference is still unresolved and its target is null
        /// when cast.
        /// </summary>
        public ISet<ElementDecl> getSubstitutionGroupOwners() {
            if (substitutionGroupOwners != null) {
                ISet<ElementDecl> result = new HashSet<ElementDecl>(substitutionGroupOwners.Count);
                foreach (var st in substitutionGroupOwners) {
                    result.Add((ElementDecl)st.getTarget());
                }
                return result;
            } else {
                return new HashSet<ElementDecl>();
            }
        }

        /**
     * Get the set of substitution group members that are known to be substitutable for
     * this element. Note that this is not necessarily the complete set of such members.
     *
     * @return a collection of ElementDecl objects for members of the substitution group
     *         that this element is a member of
     */
        public ICollection<ElementDecl> getSubstitutionGroupMembers() {
            return substitutionGroupMembers;
        }

        /**
     * Add a member to the substitution group of this element declaration
     *
     * @param member   the member to be added
     * @param compiler the schema compiler
     * @throws SchemaException if the member cannot be substituted for this element (because
     *                         either the type of member is not validly derived from the type
     *                         of the head, or because substitution has been blocked)
     */
        public void addSubstitutionGroupMember(ElementDecl member, SchemaCompiler compiler) {
            // Serialises all membership changes on this head, since the member collection and the
            // list of complex types may be replaced below while other threads read them.
            lock(this)  {
                if (!substitutionGroupMembers.Contains(member)) {
                    var config = getConfiguration();
                    // The element's own entry is added by setElementName, so a self-addition skips
                    // the substitutability checks and the recompilation of content models.
                    if (member != this) {
                        // see BugID 2466.  Only need to fix up the member; this fixes up the
                        // substitution group owners on demand
                        member.fixup(compiler);
                        string invalidityMessage = member.isValidlySubstitutable(this);

                        if (invalidityMessage != null) {
                            bool disallowed = false;
                            // Under XSD 1.1 a blocked derivation method is a hard error; every
                            // other reason, and every reason under XSD 1.0, only produces a
                            // warning and leaves the member out of the group.
                            if (compiler.getConfiguration().getXsdVersion() == Configuration.XSD11
                                && invalidityMessage.StartsWith("required type derivation method")) {
                                disallowed = true;
                            }
                            string memberName = member.getDisplayName();
                            string message = "Element " + Err.wrap(memberName, Err.ELEMENT) + " cannot participate in the substitution group of element " + Err.wrap(getName(), Err.ELEMENT)
                                             + ": " + invalidityMessage;
                            // look for a substitutability path

                            try {
                                foreach (ElementDecl substGroupOwner in getSubstitutionGroupOwners()) {
                                    if (member.isValidlySubstitutable(substGroupOwner) == null) {
                                        message += ". However, element " + Err.wrap(memberName, Err.ELEMENT) + " can substitute for element " + Err.wrap(substGroupOwner.getDisplayName(), Err.ELEMENT);
                                        break;
                                    }
                                }
                            } catch (MissingComponentException) {
                                // ignore, we only wanted to improve the diagnostics
                            }
                            if (disallowed) {
                                compiler.error(message, member);
                                throw new SchemaException("Disallowed substitution group membership");
                            } else {
                                compiler.warning(message, member);
                            }
                            // On a warning the member is not added, and complex types using this
                            // element are not recompiled.
                            return;
                        }
                    }
                    // Once a namespace is sealed its substitution groups are frozen, because
                    // compiled validators, queries or stylesheets already depend on the
                    // membership.
                    if (member != this && config.isSealedNamespace(getTargetNamespace())) {
                        var se =
                            new SchemaException(
                                "It is not possible to add to the substitution group of element " + getName() +
                                " in namespace '" + getTargetNamespace() + "', because the schema for that namespace" +
                                " has already been used for validating instance documents, or for compiling queries or stylesheets");
                        se.setLocator(member);
                        throw se;
                    }
                    substitutionGroupMembers.Add(member);
                    // The collection starts as a List, which is cheap for a few entries; after
                    // more than 10 it becomes a HashSet so that the Contains check above stays
                    // fast. The new set holds the same members, and the check runs after every
                    // addition.
                    if (substitutionGroupMembers.Count > 10) {
                        substitutionGroupMembers = new HashSet<ElementDecl>(substitutionGroupMembers);
                    }
                    // Content models that reference this element must be rebuilt, because they
                    // accept members of its substitution group.
                    if (member != this) {
                        foreach (UserComplexType type in complexTypesUsingThisElement) {
                            type.recompile(compiler);
                        }
                    }
                }
            }
        }

        /**
     * Register a complex type whose content model references this element declaration.
     * We keep this list because we detect illegal substitution group memberships only
     * at fixup time, because of the lax circularity rules, and we need to recompile the
     * content models if such a membership is introduced.
     *
     * @param type a complex type that references this element declaration
     */
        public void registerComplexTypeUsingThisElement(UserComplexType type) {
            lock(this)  {
                if (!complexTypesUsingThisElement.Contains(type)) {
                    complexTypesUsingThisElement.Add(type);
                    // Uses the same List to HashSet switch as the substitution group members, for
                    // the same reason.
                    if (complexTypesUsingThisElement.Count > 10) {
                        complexTypesUsingThisElement = new HashSet<UserComplexType>(complexTypesUsingThisElement);
                    }
                }
            }
        }

        /**
     * Check whether this element declaration is abstract
     *
     * @return true if this element declaration has abstract="true" specified
     */
        public bool isAbstract() {
            return isAbstractDecl;
        }

        /**
     * Check whether this element declaration is nillable
     *
     * @return true if this element declaration has nillable="true" specified
     */
        public bool isNillable() {
            return nillable;
        }

        /**
     * Check whether this element declaration is a global declaration, that is,
     * if it is defined as an immediate child of the xs:schema element
     *
     * @return true if this element declaration is defined as a global element
     */
        public bool isGlobal() {
            return global;
        }

        public void setAbstract(bool isAbstract) {
            isAbstractDecl = isAbstract;
        }

        public void setBlock(int block) {
            this.block = block;
        }

        public void setFinalProhibitions(int finalValue) {
            this.finalProhibitions = finalValue;
        }

        /**
     * Set the value constraint on this element declaration (fixed or default)
     *
     * @param vc the value constraint
     */
        public void setValueConstraint(ValueConstraint vc) {
            valueConstraint = vc;
        }

        public void setNillable(bool nillable) {
            this.nillable = nillable;
        }

        /**
     * Set the fully-qualified name of the declaration (including namespace).
     *
     * @param elementName the QName of the element, including namespace
     * @param fingerprint the combined fingerprint of the URI and local part
     */
        public void setElementName(StructuredQName elementName, int fingerprint) {
            // The name is set after construction, and the declaration adds itself as a member of
            // its own substitution group. A second call adds it again, because no duplicate check
            // is made here.
            this.elementName = elementName;
            this.fingerprint = fingerprint;
            targetNamespace = elementName.getURI();
            substitutionGroupMembers.Add(this);
        }

        /**
     * Set the fully-qualified name of the declaration (including namespace).
     *
     * @param elementName the QName of the element, including namespace
     */
        public void setElementName(StructuredQName elementName) {
            this.elementName = elementName;
            // The fingerprint is allocated from the configuration's name pool for the URI and
            // local part.
            fingerprint = getConfiguration().getNamePool().allocateFingerprint(elementName.getURI(), elementName.getLocalPart());
            targetNamespace = elementName.getURI();
            substitutionGroupMembers.Add(this);
        }

        /**
     * Get the name of this schema component
     */
        public StructuredQName getComponentName() {
            return elementName;
        }

        public int getFingerprint() {
            return fingerprint;
        }

        /**
     * Register as one of the elements that uses this element as head of a substitution group
     *
     * @param qName the QName of this elements denoting this element as a substitution group head, annotated with its position in the document
     */
        public void addSubstitutionGroupHead(StructuredQName qName) {
            // The owner list is created only when needed; null means "not in any substitution
            // group", and several methods test for that.
            if (substitutionGroupOwners == null) {
                substitutionGroupOwners = new List<SimpleComponentReference>(2);
            }
            var name = new SimpleComponentReference(SymbolSpace.ELEMENT, qName, getConfiguration());
            name.setLocator(this);
            substitutionGroupOwners.Add(name);
        }

        /**
     * Set the type of element (complex type definition or simple type definition)
     */
        public void setTypeReference(TypeReference type) {
            typeReference = type;
        }

        public void addTypeAlternative(TypeAlternative alternative) {
            if (typeAlternatives == null) {
                typeAlternatives = new List<TypeAlternative>(5);
            }
            typeAlternatives.Add(alternative);
        }

        public bool hasTypeAlternatives() {
            return typeAlternatives != null;
        }

        /*@Nullable*/
        public IList<TypeAlternative> getTypeAlternatives() {
            return typeAlternatives;
        }


        /// <summary>
        /// The references stack holds the chain of members from the start of the walk up to this
        /// element. Meeting this element again on the stack means the substitution group is
        /// circular, which is a fatal error.
        /// </summary>
        public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler) {

            // The rule for detecting cycles in the schema requires elements to be checked, and this is the
            // only place where this can be done because the substitution group owners are component names in the
            // SchemaDocument object, and the entire substitution group owners list is therefore resolved at fixup
            // time. It isn't possible for the validate() methods to track down the substitution group ownership
            // because this list isn't set up until fixup()
            foreach (var se in references) {

                if (se == this) {
                    compiler.error(
                        "Element declaration " + getDisplayName() +
                        " participates in a substitution group whose definition is circular",
                        this);
                    throw new SchemaException("Circular definition found");
                }

                // Otherwise, we also have a substitution group member
                // (This is an awful workaround to ensure the substitution group list is populated, but it seems to be
                // necessary at least for cyc-hier.xsd
                addSubstitutionGroupMember((ElementDecl)se, compiler);
            }

            if (substitutionGroupOwners != null) {
                // This element is pushed only while its owners are visited, so the stack always
                // reflects the current path and is popped again before returning.
                references.Push(this);
                foreach (var name in substitutionGroupOwners) {
                    // Owners that cannot be resolved are skipped here; fixupSubstitutionGroup
                    // reports them as a warning.
                    name.tryToResolve(compiler, false);
                    if (name.isResolved()) {
                        ((ElementDecl)name.getTarget()).lookForCycles(references, compiler);
                    }
                }
                references.Pop();
            }
        }

        /**
     * Perform fixups to this declaration, following compilation of the schema
     *
     * @param compiler the schema compiler
     * @return true if the element declaration is valid
     * @throws SchemaException if the substitution group owner is not found in the schema
     */
        public override bool fixup(SchemaCompiler compiler) {
            bool ok = true;
            // The status moves to VALIDATING before any recursion, so a circular reference back to
            // this element skips this block and does not recurse forever.
            if (getFixupStatus() == SchemaValidationStatus.INITIAL) {
                setFixupStatus(SchemaValidationStatus.VALIDATING);

                // If an element declaration is a substitution group member, we need to
                // ensure that the type of this element is validly derived from the type of the head element
                if (substitutionGroupOwners != null) {
                    foreach (var name in substitutionGroupOwners) {
                        var owner = (ElementDecl)PreparedSchema.validateReference(name, compiler, false);
                        // If an owner is missing, the owner list is cleared so that later passes
                        // (validate, serialize, getSubstitutionGroupOwners) never cast a null
                        // target.
                        if (owner == null) {
                            setFixupStatus(SchemaValidationStatus.INVALID);
                            substitutionGroupOwners = null;
                            return false;
                        }

                        // This assigns rather than combines, so only the last owner's fixup result
                        // is kept in ok at this point.
                        ok = owner.fixup(compiler);
                    }
                }

                if (typeReference != null && !typeReference.isDangling()) {
                    SchemaType st;
                    try {
                        st = (SchemaType)PreparedSchema.validateReference(typeReference, compiler, false);
                    } catch (MissingComponentException) {
                        st = null;
                    }

                    // An unresolvable type is replaced with xs:error. This makes later getType
                    // calls return a definite type instead of looking the name up again.
                    if (st == null) {
                        setFixupStatus(SchemaValidationStatus.INVALID);
                        typeReference = new TypeReference(StandardNames.XS_ERROR, getConfiguration(), this);
                        return false;
                    }
                    if (st is UserSchemaComponent) {
                        ok &= ((UserSchemaComponent)st).fixup(compiler);
                    }
                }

                if (hasTypeAlternatives()) {
                    foreach (TypeAlternative ata in getTypeAlternatives()) {
                        ok &= ata.fixup(compiler);
                    }
                }

                foreach (IdentityConstraintReference constraintRef in constraintRefs) {
                    constraintRef.tryToResolve(compiler, false);
                }
            }
            // This also runs when fixup had already started or finished. A re-entrant call made
            // while VALIDATING therefore sets the status to VALID, with ok still true.
            setFixupStatus(ok ? SchemaValidationStatus.VALID : SchemaValidationStatus.INVALID);
            return ok;
        }

        /**
     * NodeTest to test whether a node conforms to the schema defined type of this element
     *
     * @return a test (based on type annotations) to test conformance with the schema type
     */
        public Saxon.Hej.pattern.NodeTest makeSchemaNodeTest() {
            return new SchemaElementTest(this);
        }

        /**
     * Check that the element declaration is valid.
     *
     * @param compiler the schema compiler
     * @return true if the element declaration is valid
     * @throws SchemaException if the element is invalid
     */
        public override bool validate(SchemaCompiler compiler) {
            if (!isValidationNeeded()) {
                return true;
            }

            bool ok = true;

            setValidationStatus(SchemaValidationStatus.VALIDATING);

            // Stays true unless the type is taken from the first substitution group owner. In that
            // case the derivation check against owners further below is skipped, as the condition
            // at the owner loop shows.
            bool defaultTypeReference = true;
            if (typeReference != null) {
                // a local element can refer to a type declared previously in the same schema document: this
                // actually requires resolution at fixup time, to allow for extensibility from DTDs.
                typeReference.tryToResolve(compiler, false);
            } else if (substitutionGroupOwners != null) {
                // 3.3.6 Constraint 2 - Default
                var owner = (ElementDecl)PreparedSchema.validateReference(substitutionGroupOwners[0], compiler, false);
                if (owner != null) {
                    var type = owner.getType();
                    typeReference = new TypeReference(type.getFingerprint(), getConfiguration(), this);
                    typeReference.setTarget(type);
                    defaultTypeReference = false;
                } else {
                    typeReference = new TypeReference(AnyType.getInstance().getFingerprint(), getConfiguration(), this);
                    typeReference.setTarget(AnyType.getInstance());
                    defaultTypeReference = false;
                }
            }

            if (typeReference != null) {
                PreparedSchema.validateReference(typeReference, compiler, false);

                // An unresolved type marks the declaration invalid but returns true, because the
                // missing type has already been reported and a second error is not wanted.
                if (!typeReference.isResolved()) {
                    // an unknown type can be caused by an unreadable schema definition file;
                    // we've already warned about this
                    setValidationStatus(SchemaValidationStatus.INVALID);
                    return true;
                }
            }

            var st = getType();
            if(st!=null) {
                if(st.isComplexType()) {
                    if(st is UserComplexType) {
                        ok = ((UserComplexType)st).validate(compiler);
                    }
                } else if(st.isSimpleType()) {
                    var sst = (SimpleType)st;
                    if(sst is UserSimpleType) {
                        ok = ((UserSimpleType)sst).validate(compiler);
                    }
                    if(ok && compiler.getLanguageVersion()==Configuration.XSD10 && getValueConstraint()!=null
                       && sst.getBuiltInBaseType().getFingerprint()==StandardNames.XS_ID) {
                        compiler.error("An element of type xs:ID must have no fixed or default value", this);
                        ok = false;
                    }
                }

                if(getFixedValue()!=null) {
                    ok &= validateSimpleValue(st, "fixed", compiler);
                }

                if(getDefaultValueLexicalForm()!=null) {
                    ok &= validateSimpleValue(st, "default", compiler);
                }

                // For substitution group, check that each member is validly substitutable for this element
                bool firstSGOwner = true;
                // The single & evaluates both sides, which here has the same effect as &&.
                if(substitutionGroupOwners!=null & defaultTypeReference) {
                    foreach(var name in substitutionGroupOwners) {
                        if(defaultTypeReference || !firstSGOwner) {
                            var owner = (ElementDecl)PreparedSchema.validateReference(name, compiler, false);
                            if(owner != null) {
                                var ost = owner.getType();
                                try {
                                    compiler.getConfiguration().checkTypeDerivationIsOK(st, ost, owner.finalProhibitions);
                                } catch(SchemaException e) {
                                    compiler.error("Element " + getDisplayName() + " cannot be in the substitution group of " + owner.getDisplayName() + ". " + e.Message, this);
                                    ok = false;
                                }
                            }
                        }

                        if(compiler.getLanguageVersion()==Configuration.XSD10 && !firstSGOwner) {
                            compiler.error("In XML Schema 1.0, an element can participate in one substitution group only", this);
                        }
                        firstSGOwner = false;
                    }
                }

                // Register key references itself, complex type, and the containing element declaration.
                // Save the key ref for the second pass, at which point constraints will have been resolved.
                foreach(IdentityConstraintReference constraintRef in constraintRefs) {
                    compiler.addPendingTypeCheck(constraintRef, st);
                }
            }

            if(hasTypeAlternatives()) {
                foreach(TypeAlternative alt in getTypeAlternatives()) {
                    var stype = alt.getSchemaType();
                    if(stype is UserDefinedType) {
                        ok &= ((UserSchemaComponent)stype).validate(compiler);
                    }
                    // Alternatives that resolve to xs:error are not checked against the declared
                    // type.
                    if(stype != ErrorType.getInstance()) {
                        try {
                            compiler.getConfiguration().checkTypeDerivationIsOK(stype, st, finalProhibitions);
                        } catch(SchemaException e) {
                            compiler.error("Invalid alternative type. " + e.Message, alt);
                            ok = false;
                        }
                    }
                }
            }

            foreach(IdentityConstraintReference constraint in constraintRefs) {
                constraint.tryToResolve(compiler, false);
                if(!constraint.isResolved()) {
                    compiler.error("Cannot resolve integrity constraint reference " + constraint.getTargetComponentName().getDisplayName(), this);
                    // An unresolved identity constraint stops validation at once, and the
                    // validation status is left as VALIDATING.
                    return false;
                } else {
                    var icr = (IdentityConstraint)constraint.getTarget();
                    // Each reference must point to a constraint of the same kind that the
                    // reference element names (key, keyref or unique).
                    switch (constraint.getExpectedKindOfConstraint())
                    {
                        case StandardNames.XS_KEY:
                            if(!(icr is Key))
                            {
                                compiler.error("Target of xs:key reference must be an xs:key element", constraint);
                                ok = false;
                            }
                            break;
                        case StandardNames.XS_KEYREF:
                            if(!(icr is KeyRef))
                            {
                                compiler.error("Target of xs:keyref reference must be an xs:keyref element", constraint);
                                ok = false;
                            }
                            break;
                        case StandardNames.XS_UNIQUE:
                            if(!(icr is Unique))
                            {
                                compiler.error("Target of xs:unique reference must be an xs:unique element", constraint);
                                ok = false;
                            }
                            break;
                    }
                }
            }
            setValidationStatus(ok ? SchemaValidationStatus.VALID : SchemaValidationStatus.INVALID);
            return ok;
        }

        /**
     * Test whether this element is a valid substitute for the other element: that is, whether the other element's
     * block attribute prevents this member from being a valid substitute.
     *
     * @param other the potential head of the substitution group
     * @return null if this member can substitute for the other, or a string explaining why this is disallowed.
     */
        /*@Nullable*/
        private string isValidlySubstitutable(ElementDecl other) {

            int otherBlock = other.getBlock();
            if (this == other) {
                return null;
            }
            // A head that blocks substitution rejects every member except itself.
            if ((otherBlock & SchemaType.DERIVATION_SUBSTITUTION) != 0) {
                return "substitution has been blocked";
            }

            // Breadth-first search up the substitution group owners, starting from this element.
            // It looks for the other declaration anywhere in the chain, so membership through
            // intermediate heads also counts. A circular chain is rejected earlier by
            // lookForCycles.
            bool found = false;
            var test = new LinkedList<ElementDecl>();
            test.AddLast(this);
            while (test.Count != 0) {
                if (test.Contains(other)) {
                    found = true;
                    break;
                }
                ElementDecl first = LinkedListUtils.PollFirst(test);
                LinkedListUtils.AddAll(test, first.getSubstitutionGroupOwners());
            }

            if (!found) {
                return "element declaration is not a member of the substitution group";
            }

            // Collects every derivation method used between this element's type and the head's
            // type, and adds each base type's block to the head's block. If any method collected
            // is blocked, substitution is refused. For example, if the member type extends a type
            // that restricts the head type, derivation holds extension|restriction, and a head
            // with block="restriction" refuses it.
            int derivation = 0;
            int block = otherBlock;
            SchemaType testType = getType();
            SchemaType headType = other.getType();
            if (headType == null) {
                headType = AnyType.getInstance();
            }
            // The walk stops at xs:anyType even when the head type is never reached, so a type not
            // derived from the head's type is not reported here; validate checks that separately
            // with checkTypeDerivationIsOK.
            while (testType != null && testType != AnyType.getInstance() && !testType.isSameType(headType)) {
                derivation |= testType.getDerivationMethod();
                testType = testType.getBaseType();
                block |= testType.getBlock();
            }
            if ((derivation & block) != 0) {
                return "required type derivation method (extension or restriction) has been blocked";
            }
            return null;

        }

        /**
     * Test whether a simple value (fixed or default) is OK with respect to the declared type.
     *
     * @param type     the declared type of the element
     * @param property the name of the value property, either "fixed" or "default"; the error message is different for the two cases
     * @param compiler the compiler (gives access to error reporting and the configuration)
     * @return true if the value is OK
     */
        private bool validateSimpleValue(SchemaType type, string property, SchemaCompiler compiler) {
            // The type that the fixed or default value is checked against: the simple type itself,
            // the content type of a simple-content complex type, or xs:string for a mixed type
            // that may be empty. Element-only and empty content cannot carry a value.
            SimpleType sType;
            if (type.isSimpleType()) {
                sType = (SimpleType)type;
            } else if (((ComplexType)type).isSimpleContent()) {
                sType = ((ComplexType)type).getSimpleContentType();
            } else if (((ComplexType)type).isMixedContent()) {
                if (!((ComplexType)type).isEmptiable()) {
                    compiler.error("An element with mixed content may have a " + property + " value only if its type is emptiable", this);
                    return false;
                } else {
                    sType = BuiltInAtomicType.STRING;
                }
            } else {
                compiler.error("An element with a " + property + " value must have simple or mixed content", this);
                return false;
            }

            // A simple type definition must validate before its working type can be used to build
            // the typed value.
            if (sType is SimpleTypeDefinition) {
                if (!((SimpleTypeDefinition)sType).validate(compiler)) {
                    return false;
                }
                sType = (SimpleType)((SimpleTypeDefinition)sType).getWorkingType();
            }

            if (valueConstraint != null) {
                return valueConstraint.makeTypedValue(compiler, sType, getNamespaceResolver(), this);
            } else {
                return true;
            }
        }

        /// <summary>
        /// Owners that are not declared only produce a warning. After that the substitution group
        /// is checked for cycles, starting from an empty path.
        /// </summary>
        protected internal void fixupSubstitutionGroup(SchemaCompiler compiler) {
            if (substitutionGroupOwners != null) {
                foreach (ComponentReference name in substitutionGroupOwners) {
                    var owner = (ElementDecl)PreparedSchema.validateReference(name, compiler, false);
                    if (owner == null) {
                        string m = "Element " + Err.wrap(name.getTargetComponentName().getDisplayName(), Err.ELEMENT) + " is referenced as head of a substitution group for " + Err.wrap(getDisplayName())
                                   +
                                   ", but is not declared in the schema";
                        compiler.warning(m, this);
                    }
                }
                lookForCycles(new Stack<SchemaComponent>(), compiler);
            }
        }

        /**
     * Say whether this element declaration is the same as another
     * element declaration. This method is provided for the benefit of the
     * EditorTool; it is not reliable unless both element declarations are known
     * to come from reading the schema document.
     *
     * @param other the full name of another schema component
     * @return true if the element name is the same, and if the block, substitutionGroupExcluded,
     *         and type attributes have the same fingerprints
     */
        public bool isSameDeclaration(ElementDecl other) {
            if (this == other) {
                return true;
            }
            if (getFingerprint() != other.getFingerprint()) {
                return false;
            }
            // Declarations whose generated ids differ are treated as different, and generatedId
            // must already be set on this object.
            if (!generatedId.Equals(other.generatedId)) {
                return false;
            }
            if (getBlock() != other.getBlock()) {
                return false;
            }
            if (getSubstitutionGroupExclusions() != other.getSubstitutionGroupExclusions()) {
                return false;
            }
            // The types are compared only when both declarations have an explicit type reference.
            // If either has none, this check passes.
            if (typeReference != null && other.typeReference != null) {
                if (typeReference.isAnonymousType()) {
                    return other.typeReference.isAnonymousType();
                } else {
                    return typeReference.getTargetFingerprint() == other.typeReference.getTargetFingerprint();
                }
            }
            return true;
        }

        /**
     * Return true if this ElementDecl is equivalent to the given ElementDecl with respect to the
     * declared type table
     *
     * @param other an ElementDecl
     * @return true if both declarations have the same list of type alternatives
     */
        public bool hasSameTypeTable(ElementDecl other) {
            if (isSameDeclaration(other)) {
                return true;
            }
            // Declarations that both have no type alternatives are treated as having the same type
            // table, whatever their declared types are.
            if (typeAlternatives == null && other.typeAlternatives == null) {
                return true;
            }
            if (typeAlternatives == null || other.typeAlternatives == null) {
                return false;
            }
            if (typeAlternatives.Count != other.typeAlternatives.Count) {
                return false;
            }
            if (!getType().isSameType(other.getType())) {
                return false;
            }
            // typeAlternatives arrays have equal length
            for (int i = 0; i < typeAlternatives.Count; i++) {
                var ta0 = typeAlternatives[i];
                var ta1 = other.typeAlternatives[i];
                XPathExpression test0 = ta0.getCondition();
                XPathExpression test1 = ta1.getCondition();
                if ((test0 == null) != (test1 == null)) {
                    return false;
                }
                if (test0 != null && !test0.getInternalExpression().isEqual(test1.getInternalExpression())) {
                    return false;
                }
                if (!ta0.getDefaultElementNamespace().Equals(ta1.getDefaultElementNamespace())) {
                    return false;
                }
                if (!ta0.getBaseURI().Equals(ta1.getBaseURI())) {
                    return false;
                }
                if (!ta0.getSchemaType().isSameType(ta1.getSchemaType())) {
                    return false;
                }

                // Difficult to test two namespace contexts for equality, as they both can have an unlimited number
                // of bindings. Just check that the in-scope prefixes exist and are bound to the same
                // namespaces in the right sense

                ISet<string> prefixes = new HashSet<string>();
                IEnumerator<string> iter = ta0.getNamespaceContext().iteratePrefixes();
                while (iter.MoveNext()) {
                    prefixes.Add(iter.Current);
                }
                IEnumerator<string> iter1 = ta1.getNamespaceContext().iteratePrefixes();
                while (iter1.MoveNext()) {
                    var prefix1 = iter1.Current;
                    if (!prefixes.Contains(prefix1)) {
                        return false;
                    }
                }
                foreach (var prefix in prefixes) {
                    if (!ta0.getNamespaceContext().getURIForPrefix(prefix, false).Equals(ta1.getNamespaceContext().getURIForPrefix(prefix, false))) {
                        return false;
                    }
                }
            }
            return true;
        }

        /**
     * Produce a string representation of the declaration
     */
        public override string ToString() {
            return "ElementDeclaration " + getName();
        }

        /**
     * Diagnostic method: show the schema component in XML form
     * @param serializer an object that manages the details of the serialization
     */
        public void serialize(SchemaModelSerializer serializer) {
            string identifier = serializer.getId(this, true);
            serializer.startElement("element");
            serializer.emitAttribute("id", identifier);
            if (getName() != null) {
                serializer.emitAttribute("name", getName());
                if (getTargetNamespace().Length != 0) {
                    serializer.emitAttribute("targetNamespace", getTargetNamespace());
                }
            }
            serializer.emitAttribute("type", serializer.getTypeLink(getType()));
            serializer.emitAttribute("global", isGlobal() ? "true" : "false");
            if (!isGlobal() && getContainingComplexType() != null) {
                serializer.emitAttribute("containingComplexType", serializer.getId(getContainingComplexType(), false));
            }
            if (getDefaultValueLexicalForm() != null) {
                serializer.emitAttribute("default", getDefaultValueLexicalForm().ToString());
            }
            serializer.emitAttribute("nillable", isNillable() ? "true" : "false");
            // The final and block flags are written as space-separated keyword lists. For example,
            // extension|restriction becomes "extension restriction".
            if (finalProhibitions != 0) {
                string val = "";
                if ((finalProhibitions & SchemaType.DERIVATION_EXTENSION) != 0) {
                    val = "extension";
                }
                if ((finalProhibitions & SchemaType.DERIVATION_RESTRICTION) != 0) {
                    val += (val.Length == 0 ? "" : " ") + "restriction";
                }
                serializer.emitAttribute("final", val);
            }
            if (block != 0) {
                string val = "";
                if ((block & SchemaType.DERIVATION_EXTENSION) != 0) {
                    val = "extension";
                }
                if ((block & SchemaType.DERIVATION_RESTRICTION) != 0) {
                    val += (val.Length == 0 ? "" : " ") + "restriction";
                }
                if ((block & SchemaType.DERIVATION_SUBSTITUTION) != 0) {
                    val += (val.Length == 0 ? "" : " ") + "substitution";
                }
                serializer.emitAttribute("block", val);
            }
            serializer.emitAttribute("abstract", isAbstractDecl ? "true" : "false");
            if (substitutionGroupOwners != null) {
                foreach (ComponentReference substitutionGroupOwner in substitutionGroupOwners) {
                    serializer.startElement("substitutionGroupAffiliation");
                    serializer.emitAttribute("ref", serializer.getId(substitutionGroupOwner.getTarget(), false));
                    serializer.endElement();
                }
            }
            if (hasTypeAlternatives()) {
                foreach (var alt in getTypeAlternatives()) {
                    alt.serialize(serializer);
                }
            }
            foreach (IdentityConstraintReference icr in getIdentityConstraints()) {
                serializer.startElement("identityConstraint");
                serializer.emitAttribute("ref", serializer.getId((IdentityConstraint)icr.getTarget(), false));
                serializer.endElement();
            }
            if (getValueConstraint() != null) {
                getValueConstraint().serialize(serializer);
            }
            serializer.endElement();
        }

        /**
     * Return this SchemaComponent as an XPath Function item
     */
        public override Function getComponentAsFunction() {
            var thisDecl = this;
            // The component is exposed as a one-argument function from a property name to a value.
            // Unknown property names return an empty sequence.
            var lambda = new CallableDelegate((context, args) => {
                var prop = args[0].head().getStringValue();
                switch (prop) {
                    case "class":
                        return StringValue.bmp("Element Declaration");
                    case "implementation":
                        return new ObjectValue<ElementDecl>(thisDecl);
                    case "name":
                        return new StringValue(getName(), BuiltInAtomicType.NCNAME);
                    case "target namespace":
                        return new AnyURIValue(getTargetNamespace());
                    case "type definition":
                        return getType().getComponentAsFunction();
                    case "type table":
                        if (hasTypeAlternatives()) {
                            var lambda2 = new CallableDelegate((context1, args1) => {
                                string prop1 = args1[0].head().getStringValue();
                                switch (prop1) {
                                    case "class":
                                        return StringValue.bmp("Type Table");
                                    case "alternatives":
                                        IList<Item> alts = new List<Item>();
                                        foreach (var ta in getTypeAlternatives()) {
                                            alts.Add(ta.getComponentAsFunction());
                                        }
                                        return SequenceExtent.makeSequenceExtent(alts);
                                    case "default type definition":
                                        // The last alternative is treated as the default type
                                        // definition.
                                        return typeAlternatives[typeAlternatives.Count - 1].getComponentAsFunction();
                                    default:
                                        return EmptySequence.getInstance();
                                }
                            });
                            return new CallableFunction(1, lambda2, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);

                        } else {
                            return EmptySequence.getInstance();
                        }
                    case "scope":
                        var lambda1 = new CallableDelegate((context12, arguments12) => {
                            switch (((StringValue)arguments12[0].head()).getStringValue()) {
                                case "class":
                                    return StringValue.bmp("Scope");
                                case "variety":
                                    return StringValue.bmp(isGlobal() ? "global" : "local");
                                case "parent":
                                    if (!isGlobal()) {
                                        if (getContainingComplexType() != null) {
                                            return getContainingComplexType().getComponentAsFunction();
                                        }
                                        if (getContainingModelGroup() != null) {
                                            return getContainingModelGroup().getComponentAsFunction();
                                        }
                                    }
                                    return EmptySequence.getInstance();
                                default:
                                    return EmptySequence.getInstance();
                            }
                        });
                        return new CallableFunction(1, lambda1, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
                    case "value constraint":
                        return getValueConstraintAsFunction(this);
                    case "nillable":
                        return BooleanValue.get(isNillable());
                    case "identity-constraint definitions":
                        IList<Item> values = new List<Item>();
                        foreach (IdentityConstraintReference icr in getIdentityConstraints()) {
                            values.Add(((IdentityConstraint)icr.getTarget()).getComponentAsFunction());
                        }
                        return SequenceExtent.makeSequenceExtent(values);
                    case "substitution group affiliations":
                        IList<Item> affiliations = new List<Item>();
                        foreach (ElementDecl substGroupAff in getSubstitutionGroupOwners()) {
                            affiliations.Add(substGroupAff.getComponentAsFunction());
                        }
                        return SequenceExtent.makeSequenceExtent(affiliations);
                    case "substitution group exclusions":
                        IList<AtomicValue> exclusions = new List<AtomicValue>();
                        if ((getSubstitutionGroupExclusions() & SchemaType.DERIVATION_EXTENSION) != 0) {
                            exclusions.Add(StringValue.bmp("extension"));
                        }
                        if ((getSubstitutionGroupExclusions() & SchemaType.DERIVATION_RESTRICTION) != 0) {
                            exclusions.Add(StringValue.bmp("restriction"));
                        }
                        return new AtomicArray(exclusions);
                    case "disallowed substitutions":
                        IList<AtomicValue> substExclusions = new List<AtomicValue>();
                        if ((getBlock() & SchemaType.DERIVATION_EXTENSION) != 0) {
                            substExclusions.Add(StringValue.bmp("extension"));
                        }
                        if ((getBlock() & SchemaType.DERIVATION_RESTRICTION) != 0) {
                            substExclusions.Add(StringValue.bmp("restriction"));
                        }
                        if ((getBlock() & SchemaType.DERIVATION_SUBSTITUTION) != 0) {
                            substExclusions.Add(StringValue.bmp("substitution"));
                        }
                        return new AtomicArray(substExclusions);
                    case "abstract":
                        return BooleanValue.get(isAbstract());

                }
                return EmptySequence.getInstance();
            });

            return new CallableFunction(1, lambda, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);

        }

        /**
     * Indicates whether some other object is "equal to" this one.
     */
        public override bool Equals(object other) {
            // too strong a test, e.g. does not allow for different systemIds on referencing
            // and referenced prepared schema
            return other is ElementDecl &&
                   getFingerprint() == ((ElementDecl)other).getFingerprint() &&
                   getTypeFingerprint() == ((ElementDecl)other).getTypeFingerprint() &&
                   getBlock() == ((ElementDecl)other).getBlock() &&
                   getSubstitutionGroupExclusions() == ((ElementDecl)other).getSubstitutionGroupExclusions() &&
                   (getFixedValueLexicalForm() == null || getFixedValueLexicalForm().Equals(((ElementDecl)other).getFixedValueLexicalForm()));
        }

        /**
     * Returns a hash code value for the object.
     */
        public override int GetHashCode() {
            // The hash uses only the name and type fingerprints, which Equals also compares, so
            // equal objects always get equal hashes.
            return getFingerprint() ^ (getTypeFingerprint() << 10);
        }

        #region Extra methods to support ObjectSchemaComponent
        /*@Nullable*/
        public virtual ValueConstraint getFixedValueConstraint() {
            var vc = getValueConstraint();
            if (vc != null && vc.getVariety() == ValueConstraint.Variety.FIXED) {
                return vc;
            } else {
                return null;
            }
        }

        /**
     * Get the value constraint object for this declaration, accessing it if it is not fixed
     *
     * @return a ValueConstraint object if there is a default but no fixed value; otherwise null.
     */

        /*@Nullable*/
        public virtual ValueConstraint getDefaultValueConstraint() {
            var vc = getValueConstraint();
            if (vc != null && vc.getVariety() == ValueConstraint.Variety.DEFAULT) {
                return vc;
            } else {
                return null;
            }
        }

        public virtual Sequence getValueConstraintAsFunction(ComponentWithValueConstraint att) {
            if (getValueConstraint() != null) {
                return getValueConstraint().asFunction();
            } else {
                return EmptySequence.getInstance();
            }
        }

        #endregion

        public virtual UnicodeString getDefaultValueLexicalForm()  {
            var vc = getDefaultValueConstraint();
            if (vc != null) {
                return vc.getLexicalForm();
            } else {
                return null;
            }
        }

        public virtual AtomicSequence? getDefaultValue() {
            var vc = getDefaultValueConstraint();
            if (vc != null) {
                return vc.getValue();
            } else {
                return null;
            }
        }

        int block;
        ModelGroupDefinition? containingModelGroup;
        UserComplexType? containingComplexType;
        ICollection<ElementDecl> substitutionGroupMembers = new List<ElementDecl>();
        ICollection<UserComplexType> complexTypesUsingThisElement = new List<UserComplexType>();
        IList<IdentityConstraintReference>? constraintRefs;
        int fingerprint = -1;
        int finalProhibitions;
        ValueConstraint? valueConstraint;
        readonly bool global;
        bool isAbstractDecl;
        StructuredQName? elementName;
        NamespaceResolver? namespaceResolver;
        bool nillable = false;
        IList<SimpleComponentReference>? substitutionGroupOwners;
        string? targetNamespace;
        TypeReference? typeReference;
        IList<TypeAlternative>? typeAlternatives;
        // used for explain/export
        string? generatedId;
    }
}
