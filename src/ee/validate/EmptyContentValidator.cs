/*
 * Validates elements whose complex type has an empty content model, passing events on to the next
 * receiver while checking them. Any child element is reported; character data is reported unless
 * the type is mixed. For a mixed type whose declaration carries a fixed or default value, text is
 * buffered so that endElement can insert the default or fixed value when the element is empty, or
 * compare the buffered content with the fixed value. Attributes are checked through the
 * AttributeValidator base against the type's combined attribute group.
 */
using System;
using Saxon.Ejava.util;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej.ee.schema;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// Validator for an empty content type. Accepts xsi:nil
    /// </summary>
    public class EmptyContentValidator : AttributeValidator
    {

        /// <summary>
        /// Taken from the type's mixed flag; only when true is character data accepted and possibly
        /// buffered.
        /// </summary>
        private bool allowTextNodes;
        /// <summary>
        /// Set only in startElement, from the most recent rejected child element, and used by
        /// endElement when a nilled element has a fixed value.
        /// </summary>
        private Saxon.Hej.s9api.Location locationId;
        /// <summary>
        /// Stays null until text arrives for a mixed type whose declaration has a fixed or default
        /// value.
        /// </summary>
        private UnicodeBuilder buffer;
        private SchemaType schemaType;

        public EmptyContentValidator(UserComplexType type, Receiver next) : base(next)
        {
            schemaType = type;
            setAttributeGroup(type.getCombinedAttributeGroup());
            allowTextNodes = type.isMixedContent();
            setAnnotation(type);
        }

        public override SchemaType getSchemaType()
        {
            return schemaType;
        }

        protected internal override ContentValidator getChildValidator()
        {
            return new AnyTypeValidator(getNextReceiver());
        }

        public override void startElement(
                NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Saxon.Hej.s9api.Location location, int properties)
        {
            locationId = location.saveLocation();
            ValidationFailure err = new ValidationFailure(
                "Invalid child element " + Err.wrap(elemName.getDisplayName(), Err.ELEMENT) +
                        ", " + getContainingElementName() + " has an empty content model");
            err.setConstraintReference(1, "cvc-complex-type", "2.1");
            err.setSchemaType(getSchemaType());
            reportValidationError(err, true, location);
            // Dropping the buffer means endElement sees no content from before the child, so a
            // default or fixed value can still be emitted.
            buffer = null;
            // The rejected child is passed on annotated as xs:anyType rather than with its
            // supplied annotation.
            base.startElement(elemName, AnyType.getInstance(), attributes, namespaces, location, properties);
        }

        public override void characters(UnicodeString chars, Saxon.Hej.s9api.Location locationId, int properties)
        {
            // Nilled elements get this report even when the type is mixed and the text would
            // otherwise be allowed.
            checkNoCharactersWhenNil(locationId);
            if (allowTextNodes)
            {
                ElementDecl decl = getElementDeclaration();
                if (decl != null && (decl.getFixedValue() != null || decl.getDefaultValueLexicalForm() != null))
                {
                    if (buffer == null)
                    {
                        buffer = new UnicodeBuilder();
                    }
                    buffer.accept(chars);
                }
            }
            else
            {
                ValidationFailure err = new ValidationFailure(
                    "Character data is not allowed: " + getContainingElementName() +
                            " has an empty content model");
                err.setConstraintReference(1, "cvc-complex-type", "2.1");
                err.setSchemaType(getSchemaType());
                reportValidationError(err, true, locationId);
            }
            // Text is forwarded whether or not it was reported as invalid.
            nextReceiver.characters(chars, locationId, properties);
        }

        public override void endElement()
        {

            if (isNilled())
            {
                ElementDecl decl = getElementDeclaration();
                if (decl != null && decl.getFixedValue() != null)
                {
                    ValidationFailure err = new ValidationFailure(
                        "An element with xsi:nil='true' must not have a fixed value");
                    err.setConstraintReference(1, "cvc-elt", "3.2.2");
                    err.setSchemaType(getSchemaType());
                    reportValidationError(err, true, locationId);
                }
            }
            // Default and fixed values are only applied to non-nilled mixed elements; for a
            // non-mixed type no text could have been accepted.
            if (allowTextNodes && !isNilled())
            {
                ElementDecl decl = getElementDeclaration();
                if (decl != null)
                {
                    UnicodeString defaultVal = decl.getDefaultValueLexicalForm();
                    UnicodeString fixedVal = decl.getFixedValueLexicalForm();

                    // The default takes precedence when there is no content. For example, a
                    // default of "abc" on an empty element makes endElement emit "abc" before the
                    // end tag.
                    if (defaultVal != null && (buffer == null || buffer.isEmpty()))
                    {
                        // Re-entering characters both forwards the value downstream and appends it
                        // to the buffer.
                        characters(defaultVal, Loc.NONE, 0);
                    }
                    else if (fixedVal != null)
                    {
                        if (buffer == null || buffer.isEmpty())
                        {
                            characters(fixedVal, Loc.NONE, 0);
                        }
                        else if (!buffer.toUnicodeString().Equals(fixedVal))
                        {
                            ValidationFailure err = new ValidationFailure(
                                "The content " + Err.wrap(buffer.ToString(), Err.VALUE) +
                                        " of " + getContainingElementName() +
                                        " does not match the fixed value " + Err.wrap(fixedVal, Err.VALUE));
                            err.setConstraintReference(1, "cvc-elt", "5.2.2.2");
                            err.setSchemaType(getSchemaType());
                            // Reported at the element's own location, since the mismatch concerns
                            // its whole content.
                            reportValidationError(err, true, getContainingElementLocationId());
                        }
                    }
                }
            }
            base.endElement();
        }

    }
}
