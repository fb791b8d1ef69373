using System;
using System.Collections.Generic;
using Saxon.Eej.config;

using Saxon.Ejava.lang;

using Saxon.Hej.type;
using Saxon.Hej.z;
using Saxon.Ejavax.xml.transform;


namespace Saxon.Eej.ee.schema {
    ///
    /// A particle in a content model that references an element declaration.
    ///
    public class ElementParticle : Particle {
        /// 
        /// Create a particle that references an element declaration
        /// 
        /// the Saxon configuration
        /// the location of the particle in the schema document
        public ElementParticle(EnterpriseConfiguration config, SourceLocator locator) {
            // A new particle occurs exactly once until the caller overrides the bounds;
            // minOccurs=1, maxOccurs=1 matches the XSD default.
            setMinOccurs(1);
            setMaxOccurs(1);
            setLocator(locator);
            setConfiguration(config);
            // Marks which symbol space the target name is resolved in, so the reference is looked
            // up among element declarations rather than other component kinds.
            symbolSpace = SymbolSpace.ELEMENT;
        }
        /// 
        /// Make another copy. Note that this doesn't actually create a copy of the ElementDecl;
        /// that is done later if the schema model is referenced from more than one place.
        /// 
        /// a copy of the ElementParticle
        public ElementParticle copy() {
            // The copy gets no locator, so errors reported against it carry no schema document
            // position.
            ElementParticle e2 = new ElementParticle(getConfiguration(), null);
            e2.setTargetComponentName(getTargetComponentName());
            // The copy shares the same ElementDecl object as the original rather than cloning it.
            e2.setReference((ElementDecl)target);
            e2.setMinOccurs(getMinOccurs());
            e2.setMaxOccurs(getMaxOccurs());
            return e2;
        }
        /// 
        /// Get the name of the element declaration
        /// 
        /// the name as expressing an expanded QName in the form {uri}local
        public string getDisplayName() {
            return getTargetComponentName().getDisplayName();
        }
        /// 
        /// Get the namespace URI of the element declaration
        /// 
        /// the namespace URI
        public string getNamespaceURI() {
            return getTargetComponentName().getURI();
        }
        /// 
        /// Get the local part of the element name
        /// 
        /// the local part
        public string getName() {
            return getTargetComponentName().getLocalPart();
        }
        /// 
        /// Get the element declaration to which this particle refers
        /// 
        /// the referenced element declaration
        public ElementDecl getDeclaration() {
            return (ElementDecl)getTarget();
        }
        /// 
        /// Set the element declaration to which this particle refers
        /// 
        /// the referenced element declaration
        public void setReference(ElementDecl declaration) {
            setTargetComponentName(declaration.getComponentName());
            setTarget(declaration);
        }
        /// 
        /// Determine whether the wildcard can match empty content
        /// 
        /// true if the particle is emptiable, that is, if minOccurs=0
        public override bool isEmptiable() {
            // Only minOccurs decides emptiability; the referenced element's own content plays no
            // part.
            return getMinOccurs() == 0;
        }
        /// 
        /// Determine whether this particle is redundant in the content model
        /// 
        /// the containing model group
        /// true if this particle is pointless and can safely be removed from the containing model group
        public override bool isPointless(ModelGroup container) {
            return false;
        }
        /// 
        /// Identify any element declarations that can appear in the content model, directly or indirectly through
        /// model group references
        /// 
        /// used to prevent cycles causing infinite recursion
        /// the SchemaCompiler
        /// May throw a MissingComponentException if there is a model group reference that does not resolve.
        public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler) {
            // Element references are not followed into the element's type, so no recursion stack
            // is pushed; resolving the name is enough for this particle.
            tryToResolve(compiler, false);
        }
        /// 
        /// Perform Annotation Fixup (sec 5.15.2 of XSD 1.1 specfication) on this component, recursively handling
        /// all contained components
        /// 
        /// the schema compiler
        /// true if fixup for the particular component was successful
        public override bool fixup(SchemaCompiler compiler) {
            bool ok = true;
            // Fixup runs once per particle; a repeat call on a VALIDATING or VALIDATED particle
            // skips straight to marking it VALIDATED, which also stops re-entry on recursive
            // content models.
            if (getFixupStatus() == SchemaValidationStatus.NOT_VALIDATED) {
                setFixupStatus(SchemaValidationStatus.VALIDATING);
                ElementDecl decl = (ElementDecl)PreparedSchema.validateReference(this, compiler, false);
                // An unresolved reference leaves the particle INVALID, and later calls will then
                // report it as VALIDATED without retrying.
                if (decl == null) {
                    setFixupStatus(SchemaValidationStatus.INVALID);
                    return false;
                }
                // The referenced declaration is fixed up too, so its type is ready before
                // validation.
                ok = decl.fixup(compiler);
            }
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            return ok;
        }

        /// 
        /// Check that the particle is consistent. This checks that when minOccurs and maxOccurs are both
        /// specified, minOccurs <= maxOccurs.
        /// 
        /// the schema compiler
        /// true if validation succeeds
        public override bool validate(SchemaCompiler compiler) {
            switch (getValidationStatus()) {
                case SchemaValidationStatus.VALIDATED:
                    return true;
                case SchemaValidationStatus.INVALID:
                case SchemaValidationStatus.INCOMPLETE:
                    return false;
                // A particle reached again while it is still being validated reports success, so
                // recursive content models terminate instead of looping.
                case SchemaValidationStatus.VALIDATING:
                    return true;
                default:
                    if (!isResolved()) {
                        tryToResolve(compiler, false);
                        // Resolution may still fail if the declaration lives in a schema document
                        // not yet loaded; INCOMPLETE lets a later pass return false without
                        // treating it as a hard error.
                        if (!isResolved()) {
                            setValidationStatus(SchemaValidationStatus.INCOMPLETE);
                            return false;
                        }
                    }
                    setValidationStatus(SchemaValidationStatus.VALIDATING);
                    bool ok = getDeclaration().validate(compiler);
                    setValidationStatus(ok ? SchemaValidationStatus.VALIDATED : SchemaValidationStatus.INVALID);
                    return ok;
            }
        }
        /// 
        /// Compile this particle
        /// 
        /// the schema compiler
        public override void compile(SchemaCompiler compiler) {
            // Particles that failed or have not finished validation are not compiled, so compile
            // must follow a successful validate.
            if (getValidationStatus() != SchemaValidationStatus.VALIDATED) {
                return;
            }
            SchemaType st = getDeclaration().getType();
            // Only user-defined complex types need compiling here; simple and built-in types have
            // nothing to build.
            if (st is UserComplexType) {
                ((UserComplexType)st).compile(compiler);
            }
        }
        /// 
        /// Get the term in the content model, that is, the component to which the particle refers. This
        /// will be  ElementDecl, ModelGroup, or Wildcard
        /// 
        /// the term of the particle
        /// May throw a MissingComponentException if the particle does not resolve 
        /// to a model group.
        public override Term getTerm() {
            return getDeclaration();
        }
        /// 
        /// Determine the type associated with an element particle for a given element name
        /// 
        /// the element name, as a fingerprint
        /// the type associated with the element name, or null if this element is not permitted there.
        public override SchemaType getElementParticleType(int elementFingerprint) {
            try {
                ElementDecl decl = (ElementDecl)getTarget();
                // The declared name is checked first; otherwise any member of the substitution
                // group may appear in its place and carries its own type.
                if (elementFingerprint == getTargetFingerprint()) {
                    return decl.getType();
                }
                var members = decl.getSubstitutionGroupMembers();
                foreach (ElementDecl member in members) {
                    if (member.getFingerprint() == elementFingerprint) {
                        return member.getType();
                    }
                }
            } catch (MissingComponentException err) {
                // A missing component should have been caught during validation, so at this stage
                // it is turned into an unchecked state error.
                throw new IllegalStateException(err.Message);
            }
            return null;
        }

        /// 
        /// Get the particle cardinality associated with this particle for a given element name
        /// 
        /// the element name, as a fingerprint
        /// bitwise combination of ALLOWS_ZERO and ALLOWS_MANY
        public override int getElementParticleCardinality(int elementName) {
            if (elementName == getTargetFingerprint()) {
                // A substitution group member gets the same occurrence bounds as the head element
                // it replaces.
                return computeParticleCardinality(getMinOccurs(), getMaxOccurs());
            }
            var members = ((ElementDecl)getTarget()).getSubstitutionGroupMembers();
            foreach (ElementDecl member in members) {
                if (member.getFingerprint() == elementName) {
                    return computeParticleCardinality(getMinOccurs(), getMaxOccurs());
                }
            }
            // The value 8192 is the "not allowed" result callers test for when the name matches
            // neither the head nor any substitution group member.
            return 8192;    // not allowed here
        }
        /// 
        /// Ask whether this particle contains (found by an exhaustive search) a particle
        /// representing an element wildcard
        /// 
        /// true if this particle contains an element wildcard
        public override bool containsElementWildcard() {
            return false;
        }
        /// 
        /// Add all element declaration fingerprints that can appear within this particle to the supplied result set
        /// 
        /// the set to be populated
        /// only used for elements within wildcards
        public override void gatherAllPermittedElements(IntHashSet result, bool ignoreWildcards) {
            ElementDecl decl = (ElementDecl)getTarget();
            // Both the head element and every substitution group member are permitted, so all
            // their fingerprints go into the set.
            result.add(decl.getFingerprint());
            var members = decl.getSubstitutionGroupMembers();
            foreach (ElementDecl member in members) {
                result.add(member.getFingerprint());
            }

        }
        /// 
        /// Produce a string representation
        /// 
        /// a string representation of the element particle
        /// 
        public override string ToString() {
            return "ElementParticle " + getName();
        }
        /// 
        /// Serialize the particle as XML using a given SchemaModelSerializer. (Private feature)
        /// 
        /// the SchemaModelSerializer used for writing XML
        /// If this schema is compiled from a set of schema documents, all complex types
        /// are first converted into copies of their transitive closure under the base type relationship.
        /// The copy has SimpleContent if the base type had simple content, or all the
        /// model groups that apply to the type in the original including those in its base
        /// type hierarchy. There are some special rules for this, defined in the spec as the transitive
        /// closure under derivation where it ends the recursion on reaching the first complexType that
        /// has had such a transformation applied
        /// Now we serialize schema components, which means we're producing the copied model.
        /// There will no longer be any derivation steps, and all substitution groups will
        /// have been expanded into element choice products. Recursive references are then
        /// serialized as references to the ComplexType object. Note that any element particle in the schema
        /// model will already have been redirected to reference the ElementDecl object that can be found
        /// in the PreparedSchema's map of element declarations.
        public override void serializeParticle(SchemaModelSerializer serializer) {
            serializer.startElement("elementParticle");
            // Concatenating with an empty string converts the int to its decimal text.
            serializer.emitAttribute("minOccurs", getMinOccurs() + "");
            // A negative maxOccurs stands for no upper bound and is written as "unbounded".
            serializer.emitAttribute("maxOccurs", getMaxOccurs() >= 0 ? getMaxOccurs() + "" : "unbounded");
            // The reference is written as the serializer's identifier for the ElementDecl, so the
            // declaration itself must be serialized separately under that id.
            serializer.emitAttribute("ref", serializer.getId(getTarget(), false));
            serializer.endElement();
        }
    }
    /// 
    /// A particle in a content model that contains an element wildcard
    /// 
    public class ElementWildcard : Particle {
        /// <summary>
        /// The wrapped wildcard holds the namespace constraint and processContents; this particle
        /// only adds occurrence bounds.
        /// </summary>
        private Wildcard wildcard;

        /// 
        /// Create a particle that wraps an element wildcard
        /// 
        /// the Saxon configuration
        public ElementWildcard(EnterpriseConfiguration config) {
            wildcard = new Wildcard();
            wildcard.setConfiguration(config);
            setConfiguration(config);
        }
        /// 
        /// Make another copy
        /// 
        /// a copy of the ElementWildcard
        public ElementWildcard copy() {
            // The copy shares the same Wildcard object, so changes to the wildcard show through
            // both particles.
            ElementWildcard e2 = new ElementWildcard(getConfiguration()) { wildcard = wildcard };
            e2.setMinOccurs(getMinOccurs());
            e2.setMaxOccurs(getMaxOccurs());
            return e2;
        }
        /// 
        /// Create a particle that wraps an element wildcard
        /// 
        /// the element wildcard to be wrapped
        public ElementWildcard(Wildcard wc) {
            // This constructor sets no configuration, so getConfiguration on this particle returns
            // whatever the base class default is until one is set.
            wildcard = wc;
        }
        /// 
        /// Set the element wildcard that this particle wraps
        /// 
        /// the element wildcard
        public void setWildcard(Wildcard wildcard) {
            this.wildcard = wildcard;
        }
        /// 
        /// Get the element wildcard that this particle wraps
        /// 
        /// the element wildcard
        public Wildcard getWildcard() {
            return wildcard;
        }
        /// 
        /// Determine whether the wildcard can match empty content
        /// 
        /// true if the particle is emptiable, that is, if minOccurs=0
        public override bool isEmptiable() {
            return getMinOccurs() == 0;
        }
        /// 
        /// Determine whether this particle is redundant in the content model
        /// 
        /// the containing model group
        /// true if this particle is pointless and can safely be removed from the containing model group
        public override bool isPointless(ModelGroup container) {
            return false;
        }
        /// 
        /// Get the term of this particle, that is, the thing it refers to as its content model component:
        /// an ElementDecl, ModelGroup, or Wildcard
        /// 
        /// the term in the content model
        public override Term getTerm() {
            return wildcard;
        }
        /// 
        /// Perform Annotation Fixup (sec 5.15.2 of XSD 1.1 specfication) on this component, recursively handling
        /// all contained components
        /// 
        /// the schema compiler
        /// true if fixup for the particular component was successful
        public override bool fixup(SchemaCompiler compiler) {
            // A wildcard refers to no named component, so fixup always succeeds.
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }

        /// 
        /// Compile this particle
        /// 
        /// the schema compiler
        public override void compile(SchemaCompiler compiler) {
        }
        /// 
        /// Determine the type associated with an element particle for a given element name
        /// 
        /// the element name, as a fingerprint
        /// the type associated with the element name, or null if this element is not permitted there.
        public override SchemaType getElementParticleType(int elementName) {
            EnterpriseConfiguration config = getConfiguration();
            ElementDecl elementDecl;
            SchemaType elementType;
            // A name outside the wildcard's namespace constraint is not allowed here, giving null.
            if (wildcard.matches(elementName, true, config, null)) {
                if (wildcard.getProcessContents().Equals("skip")) {
                    // we know nothing about the name, so we return xs:anyType
                    return AnyType.getInstance();
                } else if (wildcard.getProcessContents().Equals("strict")) {
                    // Strict processing needs a global declaration; an unknown name is therefore
                    // not permitted and yields null.
                    elementDecl = getConfiguration().getSuperSchema().getElementDecl(elementName);
                    if (elementDecl == null) {
                        return null;
                    }
                    try {
                        elementType = elementDecl.getType();
                    } catch (MissingComponentException err) {
                        throw new IllegalStateException(err.Message);
                    }
                } else {    // lax checking
                    // Lax processing uses a declaration when one exists and otherwise treats the
                    // element as xs:anyType.
                    elementDecl = getConfiguration().getSuperSchema().getElementDecl(elementName);
                    if (elementDecl == null) {
                        return AnyType.getInstance();    // no information found; result is xs:anyType
                    }
                    // otherwise, fall through to return the element's type

                    try {
                        elementType = elementDecl.getType();
                    } catch (MissingComponentException err) {
                        throw new IllegalStateException(err.Message);
                    }
                }
            } else {
                return null;
            }
            return elementType;
        }

        /// 
        /// Get the particle cardinality associated with this particle for a given element name
        /// 
        /// the element name, as a fingerprint
        /// bitwise combination of ALLOWS_ZERO and ALLOWS_MANY
        public override int getElementParticleCardinality(int elementName) {
            EnterpriseConfiguration config = getConfiguration();
            if (wildcard.matches(elementName, true, config, null)) {
                return computeParticleCardinality(getMinOccurs(), getMaxOccurs());
            }
            // The value 8192 is the same "not allowed" code that ElementParticle returns for an
            // unmatched name.
            return 8192;    // unmatched element is not allowed
        }
        /// 
        /// Ask whether this particle contains (found by an exhaustive search) a particle
        /// representing an element wildcard
        /// 
        /// true if this particle contains an element wildcard
        public override bool containsElementWildcard() {
            return true;
        }
        /// 
        /// Add all element declaration fingerprints that can appear within this particle to the supplied result set
        /// 
        /// the set to be populated
        /// only used for elements within wildcards
        public override void gatherAllPermittedElements(IntHashSet result, bool ignoreWildcards) {
            if (!ignoreWildcards) {
                // -1 stands in the result set for "any element matched by a wildcard", since no
                // single fingerprint can describe it.
                result.add(-1);
            }
        }
        /// 
        /// Check that the particle is consistent. This checks that when minOccurs and maxOccurs are both
        /// specified, minOccurs <= maxOccurs.
        /// 
        /// the schema compiler
        /// true if validation succeeds
        public override bool validate(SchemaCompiler compiler) {
            // Only the wildcard is checked; the minOccurs/maxOccurs consistency described above is
            // not tested here.
            return wildcard.validate(compiler);
        }

        /// 
        /// Serialize the particle as XML using a given SchemaModelSerializer. (Private feature)
        /// 
        /// the SchemaModelSerializer used for writing XML
        /// If this schema is compiled from a set of schema documents, all complex types
        /// are first converted into copies of their transitive closure under the base type relationship.
        /// The copy has SimpleContent if the base type had simple content, or all the
        /// model groups that apply to the type in the original including those in its base
        /// type hierarchy. There are some special rules for this, defined in the spec as the transitive
        /// closure under derivation where it ends the recursion on reaching the first complexType that
        /// has had such a transformation applied
        /// Now we serialize schema components, which means we're producing the copied model.
        /// There will no longer be any derivation steps, and all substitution groups will
        /// have been expanded into element choice products. Recursive references are then
        /// serialized as references to the ComplexType object. Note that any element particle in the schema
        /// model will already have been redirected to reference the ElementDecl object that can be found
        /// in the PreparedSchema's map of element declarations.
        public override void serializeParticle(SchemaModelSerializer serializer) {
            // The wildcard id is obtained before the element is started, so any output the
            // serializer makes while assigning the id does not land inside this element.
            string ref_ = serializer.getId(wildcard, false);
            serializer.startElement("elementWildcard");
            serializer.emitAttribute("minOccurs", getMinOccurs() + "");
            serializer.emitAttribute("maxOccurs", getMaxOccurs() >= 0 ? getMaxOccurs() + "" : "unbounded");
            serializer.emitAttribute("ref", ref_);
            serializer.endElement();
        }
        /// 
        /// Get the original version of this component as a function item. In general this is a function
        /// whose arguments are the properties of the component, though in some cases the function also
        /// takes a second argument containing a supporting context.
        /// 
        /// a function item representing the component; or an empty
        /// sequence if the component is internal and therefore private
        public Hej.om.Function getTermComponentAsFunction() {
            return wildcard.getComponentAsFunction();
        }
    }
}
