using System;
using Saxon.Ejava.lang;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Eej.ee.validate;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Object representing an &lt;xs:attribute> element in a schema document
    /// </summary>

    public sealed class AttributeDecl : SchemaStructure, ComponentWithValueConstraint, UserSchemaComponent, SchemaDeclaration {

        /// <summary>
        /// Fixed at construction; it decides scope reporting and whether a containing complex type
        /// is serialized.
        /// </summary>
        private readonly Boolean global;            // true if this is a global declaration
        private StructuredQName attributeName;      // the name of the attribute declared by this declaration
        /// <summary>
        /// Cached name-pool fingerprint; both setAttributeName overloads keep it in step with
        /// attributeName.
        /// </summary>
        private int fingerprint;                    // fingerprint of the name
        private UserComplexType containingComplexType;  // complex type for which this is a local attribute
        private AttributeGroupDecl containingAttributeGroup;    // group in which this is a member
        private TypeReference simpleTypeRef;
        private NamespaceResolver namespaceResolver;
        private ValueConstraint valueConstraint;
        private Boolean inheritable = false;
        /**
         * Create an AttributeDecl object
         */

        public AttributeDecl(EnterpriseConfiguration config, bool global) {
            this.global = global;
            setConfiguration(config);
        }

        public Boolean isGlobal() {
            return global;
        }

        public void setContainingComplexType(UserComplexType type) {
            containingComplexType = type;
        }

        public UserComplexType getContainingComplexType() {
            return containingComplexType;
        }

        public void setContainingAttributeGroup(AttributeGroupDecl type) {
            containingAttributeGroup = type;
        }

        public AttributeGroupDecl getContainingAttributeGroup() {
            return containingAttributeGroup;
        }

        public String getName() {
            return attributeName.getLocalPart();
        }

        public String getTargetNamespace() {
            return attributeName.getURI();
        }

        public String getDisplayName() {
            return attributeName.getDisplayName();
        }

        public void setAttributeName(StructuredQName attributeName, int fingerprint) {
            this.attributeName = attributeName;
            this.fingerprint = fingerprint;
        }

        public void setAttributeName(StructuredQName attributeName) {
            this.attributeName = attributeName;
            // Allocates the fingerprint from the configuration's name pool, so setConfiguration
            // must have run first, which the constructor does.
            this.fingerprint = getConfiguration().getNamePool().allocateFingerprint(attributeName.getURI(), attributeName.getLocalPart());
        }

        public StructuredQName getComponentName() {
            return attributeName;
        }

        public NamespaceResolver getNamespaceResolver() {
            return namespaceResolver;
        }

        public void setTypeReference(TypeReference type) {
            simpleTypeRef = type;
        }
        /**
        * Get the fingerprint of this attribute
        *
        * @return the fingerprint
        */

        public int getFingerprint() {
            return fingerprint;
        }

        /**
         * Get the simple type of this attribute
         *
         * @return the simple type
         */

        public SimpleType getSimpleType() {
            // The cast assumes the reference resolves to a simple type; validate reports an error
            // when it resolves to a complex type.
            return (SimpleType)simpleTypeRef.getTarget();
        }

        /**
         * Get the type of this attribute
         *
         * @return the type
         */

        public SchemaType getType() {
            return getSimpleType();
        }

        /**
        * Get the value constraint (default or fixed value) if there is one
        *
        * @return the ValueConstraint, or null if there is none
        */

        public ValueConstraint getValueConstraint() {
            return valueConstraint;
        }

        /**
         * Set the simple type of this attribute
         *
         * @param simpleType the simple type
         */

        public void setSimpleType(SimpleType simpleType) {
            // An existing reference is retargeted rather than replaced, so other holders of that
            // reference see the new type.
            if (simpleTypeRef != null) {
                simpleTypeRef.setTarget(simpleType);
            } else {
                simpleTypeRef = new TypeReference(simpleType.getFingerprint(), getConfiguration(), null);
                simpleTypeRef.setTarget(simpleType);
            }
        }

        /**
        * Set the Value Constraint (fixed or default value) for the attribute
        *
        * @param vc the value constraint (including the attribute that holds it)
        */

        public void setValueConstraint(ValueConstraint vc) {
            valueConstraint = vc;
        }

        /**
        * Set the namespace resolver that should be used to resolve namespace prefixes in default
        * or fixed values declared for this attribute. This must be an object that can be retained
        * statically and used to resolve any namespace prefix (other than the XML namespace) at
        * use time.
        *
        * @param resolver an object that can be used to resolve any namespace prefix that might occur
        *                 in the value of this attribute
        */

        public void setNamespaceResolver(NamespaceResolver resolver) {
            namespaceResolver = resolver;
        }

        /**
         * Make a schema node test (NodeTest) for a given node. This must be an attribute declaration
         *
         * @return the constructed NodeTest, matching attributes that conform to this declaration
         */

        public NodeTest makeSchemaNodeTest() {
            return new SchemaAttributeTest(this);
        }

        /**
        * Say whether use of this attribute is inheritable
        *
        * @param inherit true if use of this attribute is inheritable
        */

        public void setInheritable(Boolean inherit) {
            inheritable = inherit;
        }

        /**
        * Ask whether this declaration allows use of the xsi:type attribute to specify a type alternative
        *
        * @return true if xsi:type is allowed to override the declared type
        */

        public Boolean hasTypeAlternatives() {
            return false;
        }

        /**
        * Ask whether use of the attribute is inheritable
        *
        * @return true if use of this attribute is inheritable
        */

        public Boolean isInheritable() {
            return inheritable;
        }


        /**
         * Check the particles of the schema component for unresolvedness.
         * A component is unresolved if it contains a reference to another component that does not exist.
         * For example, xs:element ref="foo" where there is no xs:element name="foo" in the schema.
         *
         * @param compiler used for error reporting
         * @return true if all the particles are resolved.
         */
        public override bool fixup(SchemaCompiler compiler) {
            // Only a RAW declaration resolves its type; it is marked VALIDATING first so a cyclic
            // reference back to it is not fixed up again. Any other status falls through and is
            // set to VALIDATED.
            if (getFixupStatus() == SchemaValidationStatus.RAW) {
                setFixupStatus(SchemaValidationStatus.VALIDATING);
                SchemaType st = (SchemaType) PreparedSchema.validateReference(simpleTypeRef, compiler, false);
                if (st is UserSchemaComponent &&
                        st.getValidationStatus() != SchemaValidationStatus.INVALID &&
                        !((UserSchemaComponent)st).fixup(compiler)) {
                    st = null;
                }
                if (st == null || st.getValidationStatus() == SchemaValidationStatus.INVALID) {
                    setFixupStatus(SchemaValidationStatus.INVALID);
                    return false;
                }
            }
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }


        /**
        * Validate this component
        */

        public override bool validate(SchemaCompiler compiler) {
            if (getFixupStatus() == SchemaValidationStatus.INVALID) {
                setValidationStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            Boolean ok = true;
            SchemaType stype = (SchemaType) PreparedSchema.validateReference(simpleTypeRef, compiler, false);
            // An unresolved type returns true here; the failure is left to be reported by the
            // reference check rather than by this declaration.
            if (stype == null) {
                return true;
            }
            if (stype.isComplexType()) {
                String message = "The complex type " + stype.getDescription() + " cannot be used as the type of an attribute";
                compiler.error(message, this);
                return false;
            }

            SimpleType ctype = (SimpleType)stype;

            // A type still held as its definition is replaced by its working type, and the
            // reference is updated so later getSimpleType calls return it.
            if (ctype is SimpleTypeDefinition) {
                ctype = ((SimpleTypeDefinition)ctype).getWorkingType();
                simpleTypeRef.setTarget(ctype);
            }

            SimpleType actualType = ctype;
            if (actualType == null) {
                String message = "The type of attribute " + Err.wrap(getDisplayName(), Err.ATTRIBUTE) + " has not been specified";
                compiler.error(message, this);
                return ok = false;
            }

            if (actualType is UserSimpleType) {
                ok = ((UserSimpleType)actualType).validate(compiler);
            }

            // The xml:id attribute is accepted only when declared exactly as xs:ID, not as a type
            // derived from it.
            if (getFingerprint() == StandardNames.XML_ID && actualType.getFingerprint() != StandardNames.XS_ID) {
                compiler.error("If the xml:id attribute is used, it must be of type xs:ID", this);
                return false;
            }

            // In XSD 1.0 mode, any type whose built-in base is xs:ID may not carry a fixed or
            // default value; this check is skipped when the nested type validation already failed.
            if (ok && compiler.getLanguageVersion() == 10 &&
                    getValueConstraint() != null &&
                    actualType.getBuiltInBaseType().getFingerprint() == StandardNames.XS_ID) {
                compiler.error("An attribute of type xs:ID must have no fixed or default value", this);
                return false;
            }

            if (valueConstraint != null) {
                // The fixed or default lexical form is converted to a typed value only after the
                // type is known to be valid, using the declaration's namespace resolver for
                // prefixed values.
                ok = ok && valueConstraint.makeTypedValue(compiler, actualType, getNamespaceResolver(), this);
            }

            return ok;
        }

        /**
         * Ask whether two attribute declarations have the same effect. For global attributes
         * this is trivial (identity); the test only applies to attributes declared locally in
         * a complex type. Clause 3.8.6 of the spec.
         *
         * @param other another attribute declaration
         * @return true if the two declarations are equivalent
         */

        public Boolean isSameDeclaration(AttributeDecl other) {

            // Declarations count as the same when they are the same object, or share a fingerprint
            // and either a location or the XML namespace; the last test makes an xml-namespace
            // declaration match any other declaration of the same name.
            return this == other ||
                getFingerprint() == other.getFingerprint() && (hasSameLocation(other) ||
                    getTargetNamespace().Equals(NamespaceConstant.XML));
        }

        public Boolean isNillable()
        {
            return false;
        }

        public Boolean isAbstract()
        {
            return false;
        }

        public void serialize(SchemaModelSerializer serializer) {
            String id = serializer.getId(this, true);
            serializer.startElement("attribute");
            serializer.emitAttribute("id", id);
            if (getName() != null) {
                serializer.emitAttribute("name", getName());
                if (getTargetNamespace() != null && getTargetNamespace().Length != 0) {
                    serializer.emitAttribute("targetNamespace", getTargetNamespace());
                }
            }
            SimpleType type = (SimpleType)getType();
            serializer.emitAttribute("type", serializer.getTypeLink(type));

            serializer.emitAttribute("global", isGlobal() ? "true" : "false");
            serializer.emitAttribute("inheritable", isInheritable() ? "true" : "false");
            if (!isGlobal() && getContainingComplexType() != null) {
                serializer.emitAttribute("containingComplexType", serializer.getId(getContainingComplexType(), false));
            }

            // Only a default value is emitted as an attribute; a fixed value appears only through
            // the serialized value constraint.
            if (getDefaultValueLexicalForm() != null) {
                serializer.emitAttribute("default", getDefaultValueLexicalForm().ToString());
            }
            if (getValueConstraint() != null) {
                getValueConstraint().serialize(serializer);
            }
            serializer.endElement();
        }

        /**
        * Get schema component corresponding to this component.
        *
        * @return a function item that delivers the schema component.
        */

        public override Function getComponentAsFunction() {
            AttributeDecl thisAttributeDecl = this;
            CallableFunction fn = new CallableFunction(1, new CallableDelegate(
        (context, arguments) => {
            String name = arguments[0].head().getStringValue();
            switch (name) {
                case "class":
                    return StringValue.bmp("Attribute Declaration");
                case "implementation":
                    return new ObjectValue<AttributeDecl>(thisAttributeDecl);
                case "name":
                    return new StringValue(getName(), BuiltInAtomicType.NCNAME);
                case "target namespace":
                    return new AnyURIValue(getTargetNamespace());
                case "type definition":
                    return ((SimpleType)getType()).getComponentAsFunction();
                case "scope":
                    // Scope is itself a component function: a global declaration has no parent,
                    // and a local one reports its complex type before its attribute group.
                    CallableFunction scopeFn = new CallableFunction(1, new CallableDelegate(
        (context1, arguments1) => {
            switch (arguments1[0].head().getStringValue()) {
                case "class":
                    return StringValue.bmp("Scope");
                case "variety":
                    if (isGlobal()) {
                        return StringValue.bmp("global");
                    }
                    else {
                        return StringValue.bmp("local");
                    }
                case "parent":
                    if (isGlobal()) {
                        return EmptySequence.getInstance();
                    }
                    else if (getContainingComplexType() != null) {
                        return getContainingComplexType().getComponentAsFunction();
                    }
                    else if (getContainingAttributeGroup() != null) {
                        return getContainingAttributeGroup().getComponentAsFunction();
                    }
                    else {
                        return EmptySequence.getInstance();
                    }
                default:
                    return EmptySequence.getInstance();
            }
        }), SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
                    return scopeFn;
                case "value constraint":
                    // The argument is ignored; the result always comes from this declaration's own
                    // value constraint.
                    return getValueConstraintAsFunction(this);
                case "inheritable":
                    return BooleanValue.get(isInheritable());
                default:
                    return EmptySequence.getInstance();
            }
        }), SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
            return fn;
        }

        public ValueConstraint getFixedValueConstraint() {
            ValueConstraint vc = getValueConstraint();
            // Returns the constraint only when it is fixed; a default constraint yields null here,
            // and getDefaultValueConstraint is the mirror case.
            return vc != null && vc.getVariety() == ValueConstraint.Variety.FIXED ? vc : null;
        }

        public ValueConstraint getDefaultValueConstraint() {
            ValueConstraint vc = getValueConstraint();
            return vc != null && vc.getVariety() == ValueConstraint.Variety.DEFAULT ? vc : null;
        }

        public Sequence getValueConstraintAsFunction(ComponentWithValueConstraint att) {
            if (getValueConstraint() != null) {
                return getValueConstraint().asFunction();
            }
            else {
                return EmptySequence.getInstance();
            }
        }
        /**
        * Get the fixed value
        *
        * @return the fixed value, or null if the attribute has no fixed value
        */
        public UnicodeString getFixedValueLexicalForm() {
            ValueConstraint @fixed = getFixedValueConstraint();
            return @fixed != null ? @fixed.getLexicalForm() : null;
        }

        public AtomicSequence getFixedValue() {
            ValueConstraint @fixed = getFixedValueConstraint();
            return @fixed != null ? @fixed.getValue() : null;
        }

        public UnicodeString getDefaultValueLexicalForm() {
            ValueConstraint def = getDefaultValueConstraint();
            return def != null ? def.getLexicalForm() : null;
        }
        public AtomicSequence getDefaultValue() {
            ValueConstraint def = getDefaultValueConstraint();
            return def != null ? def.getValue() : null;
        }


    }
}
