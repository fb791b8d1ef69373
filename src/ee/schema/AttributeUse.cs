using System;


using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.trans;
using Saxon.Hej.expr.sort;
using Saxon.Eej.config;

namespace Saxon.Eej.ee.schema {
    /// <summary>
    /// Encapsulates an XSD attribute declaration (either global or within an attributeGroup
    /// or complexType)
    /// </summary>

    public sealed class AttributeUse : SimpleComponentReference, ComponentWithValueConstraint, UserSchemaComponent 
    {

        /// <summary>
        /// Holds either a fixed or a default constraint, never both; the variety decides which of
        /// the fixed/default getters sees it.
        /// </summary>
        private ValueConstraint valueConstraint;

        /** namespace resolver holding namespace bindings used in fixed and default values */
        private NamespaceResolver namespaceResolver;

        /// <summary>
        /// Optional unless set otherwise, matching an attribute use with no use attribute.
        /// </summary>
        private Optionality useFlag = Optionality.OPTIONAL;

        // Initially set -1 to indicate that explicit inheritability was not set
        private int inheritable = -1;

        /** containing attribute group, if any */

        private AttributeGroupDecl containingAttributeGroupDecl;

        public AttributeUse(EnterpriseConfiguration config) {
            setConfiguration(config);
            // Fixed symbol-space code for attribute references, set once here so every instance
            // resolves in the same space.
            symbolSpace = SymbolSpace.ATTRIBUTE;
        }

        /**
         * Resolve the attribute use. Also check that the attribute name is a QName
         * if its namespace prefix is bound, and has a non-absent namespace
         *
         * @param compiler The schema compiler, for access to all other schema components
         * @param fatal true if a failure to find the target component is to be treated as
         *              a static error; false if it is to be ignored. At the time of writing
         *              the default configuration throws an immediate exception
         */

        public override void tryToResolve(SchemaCompiler compiler, bool fatal) {
            // Resolution may leave the target unset; the branches below handle both outcomes.
            base.tryToResolve(compiler, fatal);
            if (isResolved()) {
                AttributeDecl decl = (AttributeDecl)getTarget();
                if (!(decl.isGlobal())) {
                    // Only a local declaration takes its containing group from this use; a global
                    // declaration is shared by many uses and is left alone.
                    decl.setContainingAttributeGroup(getContainingAttributeGroupDecl());
                }
            } else {
                string targetName = getTargetComponentName().getEQName();
                // A dummy declaration is substituted only when dangling references are allowed and
                // the caller does not treat failure as fatal; otherwise resolution fails with an
                // exception.
                if (compiler.isAllowDanglingReferences() && !fatal) {
                    compiler.warning("Unknown attribute declaration " + targetName + " (substituting dummy declaration)", this);
                    AttributeDecl decl = new AttributeDecl(compiler.getConfiguration(), false);
                    decl.setAttributeName(getTargetComponentName());
                    // The dummy is typed as xs:string so any lexical attribute value still
                    // validates against it.
                    decl.setSimpleType(BuiltInAtomicType.STRING);
                    target = decl;
                } else {
                    throw new SchemaException("Unknown attribute declaration " + targetName, this);
                }
            }
        }

        /**
         * Get the referenced attribute declaration
         *
         * @return the attribute declaration, or null if not yet resolved
         */

        public AttributeDecl getAttributeDeclaration() {
            return (AttributeDecl)getTarget();
        }

        /**
         * Get the complex type or attribute group in which this attribute reference is defined
         *
         * @return the parent AttributeGroupDecl or ComplexTypeDecl
         */

        public AttributeGroupDecl getContainingAttributeGroupDecl() {
            return containingAttributeGroupDecl;
        }

        /**
         * Set the complex type or attribute group in which this attribute reference is defined
         *
         * @param containingAttributeGroupDecl the parent CAttributeGroupDecl or ComplexTypeDecl
         */

        public void setContainingAttributeGroupDecl(AttributeGroupDecl containingAttributeGroupDecl) {
            this.containingAttributeGroupDecl = containingAttributeGroupDecl;
        }

        /**
         * Get the display name for use in messages
         *
         * @return the name as it appears in the XSD source
         */

        public string getDisplayName() {
            return getTargetComponentName().getDisplayName();
        }

        /**
         * Get the namespace context containing the namespaces used in the default and fixed
         * values, if present
         *
         * @return the namespace resolver
         */

        public NamespaceResolver getNamespaceResolver() {
            return namespaceResolver;
        }

        /**
         * Get the use flag (required | prohibited | optional) for the attribute
         *
         * @return the attribute value
         */

        public string getUse() {
            switch (useFlag.innerEnumValue) {
                case Optionality.InnerEnum.REQUIRED:
                    return "required";
                case Optionality.InnerEnum.PROHIBITED:
                    return "prohibited";
                default:
                    return "optional";
            }
        }

        /**
         * Get the cardinality associated with the attribute use flag: one of
         * {@link StaticProperty#EXACTLY_ONE}, {@link StaticProperty#EMPTY},
         * {@link StaticProperty#ALLOWS_ZERO_OR_ONE}
         *
         * @return the cardinality
         */

        public int getCardinality() {
            switch (useFlag.innerEnumValue) {
                case Optionality.InnerEnum.REQUIRED:
                    return StaticProperty.EXACTLY_ONE;
                case Optionality.InnerEnum.PROHIBITED:
                    return StaticProperty.EMPTY;
                default:
                    return StaticProperty.ALLOWS_ZERO_OR_ONE;
            }
        }

        /**
         * Get the constraint defining a fixed or default value for this attribute
         *
         * @return the object containing the fixed or default value
         */

        public ValueConstraint getValueConstraint() {
            return valueConstraint;
        }

        /**
         * Get the lexical form of the default value of an attribute, if any, defined
         * either on the AttributeUse itself or on the AttributeDeclaration that it
         * references.
         *
         * @return the default value as a string; or null if there is no default.
         */

        public UnicodeString getUnderlyingDefaultValue() {
            // A default on the use itself wins over one on the referenced declaration.
            if (getDefaultValueLexicalForm() != null) {
                return getDefaultValueLexicalForm();
            } else {
                AttributeDecl decl = getAttributeDeclaration();
                // The declaration is null until the reference is resolved, giving null rather than
                // a failure.
                return decl == null ? null : decl.getDefaultValueLexicalForm();
            }
        }

        /**
         * Gets the value of an attribute, if any, with a fixed value, defined
         * either on the AttributeUse itself or on the AttributeDeclaration that it
         * references.
         *
         * @return the fixed value; or null if there is no fixed value.
         */

        public AtomicSequence getUnderlyingFixedValue() {
            // As with defaults, a fixed value on the use overrides one on the declaration.
            if (getFixedValue() != null) {
                return getFixedValue();
            } else {
                AttributeDecl decl = getAttributeDeclaration();
                return decl == null ? null : decl.getFixedValue();
            }
        }

        /**
         * Set the namespace resolver defining the namespaces used in the default and fixed
         * values, if any
         *
         * @param resolver the namespace resolver
         */

        public void setNamespaceResolver(NamespaceResolver resolver) {
            namespaceResolver = resolver;
        }

        /**
         * Ask whether the attribute use is optional
         *
         * @return true if the use attribute has the value "optional" (or if the attribute is absent)
         */

        public bool isOptional() {
            return useFlag == Optionality.OPTIONAL;
        }

        /**
         * Ask whether the attribute use is prohibited
         *
         * @return true if the use attribute has the value "prohibited"
         */

        public bool isProhibited() {
            return useFlag == Optionality.PROHIBITED;
        }

        /**
         * Ask whether the attribute use is required
         *
         * @return true if the use attribute has the value "required"
         */

        public bool isRequired() {
            return useFlag == Optionality.REQUIRED;
        }

        /**
         * Set the use property of the attribute
         *
         * @param value the attribute value: required | prohibited | optional
         */

        public void setUse(Optionality value) {
            useFlag = value;
        }

        /**
         * Set the constraint defining a fixed or default value for this attribute use
         *
         * @param vc the constraint defining the fixed or default
         */

        public void setValueConstraint(ValueConstraint vc) {
            valueConstraint = vc;
        }

        /**
         * Set the inheritable property
         *
         * @param inherit -1 if unspecified, +1 if inheritable, 0 if non-inheritable, at the point of reference
         */

        public void setInheritable(int inherit) {
            inheritable = inherit;
        }

        /**
         * Ask whether the attribute use is inheritable: either as set explicitly at the
         * point of reference, or otherwise as defined by the attribute declaration
         * 
         * @return true if the attribute use is inheritable
         */
        public bool isInheritable() {
            switch (inheritable) {
                case 0:
                    return false;
                case 1:
                    return true;
                default:
                    // -1 (unset) or any other value falls through to the declaration; this cast
                    // needs the target to be resolved first.
                    return ((AttributeDecl)getTarget()).isInheritable();
            }
        }

        /**
         * Perform additional fixup when a schema document is reused
         *
         * @param compiler the schema compiler. Used to locate the target object
         * @return false if the reference could not be resolved
         */

        public override bool fixup(SchemaCompiler compiler) {
            // The reference is checked non-fatally, and the use is marked validated whatever that
            // check finds.
            PreparedSchema.validateReference(this, compiler, false);
            setValidationStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }


        /**
         * Validate the attribute use
         *
         * @param compiler the schema compiler for resolving references
         */

        public override bool validate(SchemaCompiler compiler) {
            // Non-fatal resolution, so an unresolved reference can still get a substituted dummy
            // declaration.
            tryToResolve(compiler, false);
            if (!isResolved()) {
                return false;
            }
            AttributeDecl decl = (AttributeDecl)getTarget();
            if (!decl.validate(compiler)) {
                return false;
            }
            SimpleType typeDef = (SimpleType)decl.getType();
            Configuration config = compiler.getConfiguration();

            // Applied only under language version 10, and only to types whose built-in base is
            // xs:ID.
            if (compiler.getLanguageVersion() == 10 && (getFixedValue() != null || getDefaultValueLexicalForm() != null)) {
                if (typeDef.getBuiltInBaseType().getFingerprint() == StandardNames.XS_ID) {
                    compiler.error("An attribute of type xs:ID must have no fixed or default value", this);
                    return false;
                }
            }

            // Converting the lexical constraint to a typed value must follow validation of the
            // declaration, because the declared simple type is needed here.
            if (valueConstraint != null && !valueConstraint.makeTypedValue(compiler, typeDef, namespaceResolver, this)) {
                return false;
            }
            AtomicSequence decVal = decl.getFixedValue();
            if (decVal != null) {
                // A default on the reference cannot override a fixed value on the declaration.
                if (getDefaultValueLexicalForm() != null) {
                    string message = "An attribute reference " + Err.wrap(getDisplayName(), Err.ATTRIBUTE) +
                            " cannot have a default value if the attribute declaration has a fixed value";
                    compiler.error(message, this);
                    return false;
                }
                if (getFixedValue() != null) {
                    // Fixed values are compared as typed values, so different lexical forms of the
                    // same value (for example "1" and "01" as integers) do not count as a
                    // conflict.
                    if (!SimpleTypeComparison.getInstance().equal(getFixedValue(), decVal)) {
                        string message = "The attribute reference " + Err.wrap(getDisplayName(), Err.ATTRIBUTE) +
                                " and the corresponding declaration have different fixed values";
                        compiler.error(message, this);
                        return false;
                    }
                }
            }
            return true;
        }

        /**
         * Serialize the attributeUse for use when exporting a schema
         *
         * @param serializer provides the streamed representation of the attributeUse
         */

        public void serialize(SchemaModelSerializer serializer) {
            // Prohibited uses are left out of the export entirely.
            if (!isProhibited()) {
                serializer.startElement("attributeUse");
                serializer.emitAttribute("required", (isRequired() ? "true" : "false"));
                serializer.emitAttribute("inheritable", (isInheritable() ? "true" : "false"));
                serializer.emitAttribute("ref", serializer.getId(getAttributeDeclaration(), false));
                if (getDefaultValueLexicalForm() != null) {
                    serializer.emitAttribute("default", getDefaultValueLexicalForm().ToString());
                }
                if (getValueConstraint() != null) {
                    getValueConstraint().serialize(serializer);
                }
                serializer.endElement();
            }
        }

        public override Function getComponentAsFunction() {
            // Captured so the function item can return the component itself under the
            // "implementation" key.
            AttributeUse thisAttributeUse = this;

            Sequence lambda(XPathContext context, Sequence[] arguments) {
                // Only the first argument's first item is read; an unknown key gives an empty
                // sequence, not an error.
                switch (arguments[0].head().getStringValue()) {
                    case "class":
                        return StringValue.bmp("Attribute Use");
                    case "implementation":
                        return new ObjectValue<AttributeUse>(thisAttributeUse);
                    case "required":
                        return BooleanValue.get(isRequired());
                    case "attribute declaration":
                        // Fails with a null reference if the target has not been resolved.
                        return getAttributeDeclaration().getComponentAsFunction();
                    case "value constraint":
                        return getValueConstraintAsFunction(this);
                    case "inheritable":
                        return BooleanValue.get(isInheritable());
                    default:
                        return EmptySequence.getInstance();
                }
            }

            Callable callable = new CallableDelegate(lambda);
            return new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }

        /// <summary>
        /// Returns the constraint only when it is fixed; a default constraint gives null here.
        /// </summary>
        public ValueConstraint getFixedValueConstraint() {
            ValueConstraint vc = getValueConstraint();
            if (vc != null && vc.getVariety() == ValueConstraint.Variety.FIXED) {
                return vc;
            } else {
                return null;
            }
        }

        public ValueConstraint getDefaultValueConstraint() {
            ValueConstraint vc = getValueConstraint();
            if (vc != null && vc.getVariety() == ValueConstraint.Variety.DEFAULT) {
                return vc;
            } else {
                return null;
            }
        }

        /// <summary>
        /// The argument is not used; the result always comes from this use's own constraint.
        /// </summary>
        public Sequence getValueConstraintAsFunction(ComponentWithValueConstraint att) {
            return getValueConstraint() == null ? EmptySequence.getInstance() : getValueConstraint().asFunction();
        }

        public UnicodeString getFixedValueLexicalForm() {
            ValueConstraint cons = getFixedValueConstraint();
            return cons == null ? null : cons.getLexicalForm();
        }

        public AtomicSequence getFixedValue() {
            ValueConstraint cons = getFixedValueConstraint();
            return cons == null ? null : cons.getValue();
        }

        public UnicodeString getDefaultValueLexicalForm() {
            ValueConstraint cons = getDefaultValueConstraint();
            return cons == null ? null : cons.getLexicalForm();
        }

        public AtomicSequence getDefaultValue() {
            ValueConstraint cons = getDefaultValueConstraint();
            return cons == null ? null : cons.getValue();
        }
    }
}
