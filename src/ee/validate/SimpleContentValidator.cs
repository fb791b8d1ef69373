/*
 * Validates an element whose content must be a single simple value, acting as a stage in a
 * receiver pipeline that forwards every event downstream. Text events are passed on at once and
 * also gathered into a buffer. A child element is reported as an error and marks the element
 * locally invalid. At endElement the gathered text is checked in order: the xsi:nil rule, then
 * supplying a default or fixed value for empty content, then validating against the content type,
 * then comparing with any fixed value.
 */
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Eej.ee.schema;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// Validator for an element whose type is a simple type, or a complex type with simple
    /// content. Attributes are checked against the type's attribute declarations (a simple type
    /// has none); child elements are not allowed; the text is gathered and, at the end of the
    /// element, completed from a default or fixed value, checked against the fixed value and
    /// validated against the simple (content) type.
    /// </summary>
    public class SimpleContentValidator : AttributeValidator
    {
        /// <summary>
        /// The declared type, used as the annotation and attached to every failure; contentType is
        /// what the text is actually validated against.
        /// </summary>
        private readonly SchemaType schemaType;
        private readonly SimpleType contentType;
        /// <summary>
        /// Created on the first text event; while null the content counts as the empty string.
        /// </summary>
        private UnicodeBuilder buffer;
        /// <summary>
        /// Set by any child element, which prevents a default or fixed value from being supplied
        /// for apparently empty text.
        /// </summary>
        private bool foundChildren;

        public SimpleContentValidator(ElementDecl decl, SchemaType type, Receiver next) : base(next)
        {
            schemaType = type;
            setElementDeclaration(decl);
            if (type is SimpleType simple)
            {
                contentType = simple;
            }
            else
            {
                // Any type that is not simple must be a UserComplexType here, or this cast throws.
                UserComplexType complex = (UserComplexType)type;
                setAttributeGroup(complex.getCombinedAttributeGroup());
                // May yield null, in which case endElement skips content validation entirely.
                contentType = complex.getSimpleContentType();
            }
            setAnnotation(type);
        }

        public override SchemaType getSchemaType()
        {
            return schemaType;
        }

        /// <summary>A child element is an error here; its own content is not checked further.</summary>
        protected internal override ContentValidator getChildValidator()
        {
            AnyTypeValidator v = new AnyTypeValidator(getNextReceiver());
            v.setPipelineConfiguration(getPipelineConfiguration());
            v.setValidationContext(getValidationContext());
            return v;
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                                          NamespaceMap namespaces, Location location, int properties)
        {
            foundChildren = true;
            ValidationFailure err = new ValidationFailure(
                "Element " + Err.wrap(elemName.getDisplayName(), Err.ELEMENT) + " is not allowed as a child of " +
                getContainingElementName() + ", whose type has simple content");
            err.setConstraintReference(1, "cvc-type", "3.1.2");
            err.setSchemaType(schemaType);
            reportValidationError(err, true, location);
            // Stops the end-of-element checks, since the gathered text excludes the child's
            // content and would give misleading errors.
            locallyInvalid = true;
            // The child is forwarded annotated as xs:anyType rather than dropped.
            base.startElement(elemName, AnyType.getInstance(), attributes, namespaces, location, properties);
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            checkNoCharactersWhenNil(locationId);
            if (buffer == null)
            {
                buffer = new UnicodeBuilder();
            }
            buffer.accept(chars);
            // Text goes downstream immediately; the buffered copy is used only at the end.
            nextReceiver.characters(chars, locationId, properties);
        }

        public override void endElement()
        {
            Location loc = getContainingElementLocationId() ?? Loc.NONE;
            UnicodeString text = buffer == null ? EmptyUnicodeString.getInstance() : buffer.toUnicodeString();
            ElementDecl decl = getElementDeclaration();
            // A nilled element gets no content validation; only a declared fixed value is an
            // error.
            if (isNilled())
            {
                if (decl != null && decl.getFixedValue() != null)
                {
                    ValidationFailure err = new ValidationFailure(
                        "An element with xsi:nil='true' must not have a fixed value");
                    err.setConstraintReference(1, "cvc-elt", "3.2.2");
                    err.setSchemaType(schemaType);
                    reportValidationError(err, true, loc);
                }
                nextReceiver.endElement();
                return;
            }
            // For example, <e/> with a declared default "5" gets "5" emitted downstream and
            // validated as its content. The default is tried before the fixed value.
            if (!foundChildren && text.length() == 0 && decl != null)
            {
                // An empty element takes its default or fixed value, which is then validated.
                UnicodeString supplied = decl.getDefaultValueLexicalForm();
                if (supplied == null)
                {
                    supplied = decl.getFixedValueLexicalForm();
                }
                if (supplied != null)
                {
                    // Emitting the supplied value makes it part of the output, not just of the
                    // check.
                    nextReceiver.characters(supplied, Loc.NONE, 0);
                    text = supplied;
                }
            }
            if (!locallyInvalid && contentType != null)
            {
                ValidationFailure err = contentType.validateContent(text, getNamespaceResolver(),
                    getConfiguration().getConversionRules());
                if (err != null)
                {
                    err.setConstraintReference(1, "cvc-type", "3.1.3");
                    err.setSchemaType(schemaType);
                    // A locator already set by the type's own check is kept.
                    if (err.getLocator() == null)
                    {
                        err.setLocator(loc);
                    }
                    reportValidationError(err, true, loc);
                }
                else if (decl != null && decl.getFixedValueConstraint() != null &&
                         !decl.getFixedValueConstraint().testFixedValue(getConfiguration(), text, contentType, getNamespaceResolver()))
                {
                    ValidationFailure fixedErr = new ValidationFailure(
                        "The content " + Err.wrap(text.ToString(), Err.VALUE) + " of " + getContainingElementName() +
                        " does not match the fixed value " + Err.wrap(decl.getFixedValueLexicalForm(), Err.VALUE));
                    fixedErr.setConstraintReference(1, "cvc-elt", "5.2.2.2");
                    fixedErr.setSchemaType(schemaType);
                    reportValidationError(fixedErr, true, loc);
                }
            }
            // Reached on every non-nilled path, so the end event is always forwarded.
            nextReceiver.endElement();
        }
    }
}
