using Saxon.Eej.ee.schema;
using Saxon.Ejava.util;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using System.Collections.Generic;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// A LaxValidator is a filter on the push pipeline that performs streaming validation against schema
    /// definitions retrieved from a Configuration. 
    /// </summary>
    /// <remarks>The LaxValidator validates the element being written against the schema, if a declaration
    /// for the element can be found in the schema.
    /// </remarks>
    public class LaxValidator : ContentValidator
    {
        /**
         * Create a LaxValidator
         *
         * @param next The next receiver in the output pipeline
         */
        public LaxValidator(Receiver next) : base(next)
        {
        }

        /**
         * Get the schema type against which validation is being performed. null if none
         */
        public override SchemaType getSchemaType()
        {
            return null;
        }

        public override void startElement(
                NodeName elemName, SchemaType type,
                AttributeMap attributes, NamespaceMap namespaces,
                Location location, int properties)
        {
            // First, see if we can find an element declaration
            int fingerprint = elemName.obtainFingerprint(getNamePool());
            // The lookup may return null when no global declaration exists; makeChildValidator
            // then takes the lax path for that element.
            ElementDecl decl = (ElementDecl)getConfiguration().getElementDeclaration(fingerprint);
            makeChildValidator(decl, elemName.getStructuredQName(), location, 2);
            // Must follow makeChildValidator, since nil state comes from the validator just
            // created.
            checkNoChildrenWhenNil(location);

            // Process the attributes
            IList<AttributeInfo> atts = new List<AttributeInfo>(attributes.size());
            foreach (AttributeInfo att in attributes)
            {
                atts.Add(processAttribute(att));
            }
            AttributeMap newAtts = SequenceTool.attributeMapFromList(atts);

            // The annotation from the child validator replaces the incoming type, so the caller's
            // type argument is ignored.
            type = childValidator.getAnnotation();
            base.startElement(elemName, type, newAtts, namespaces, location, properties);
        }

        protected internal override ContentValidator getChildValidator()
        {
            return childValidator;
        }

        /**
         * Process an attribute, validating its value against any global attribute declaration
         *
         * @param att the attribute to be processed
         * @throws XPathException if the attribute is not valid
         */
        protected internal AttributeInfo processAttribute(AttributeInfo att)
        {
            string value = att.getValue();
            SimpleType annotation = BuiltInAtomicType.UNTYPED_ATOMIC;
            AttributeDecl decl = (AttributeDecl)getConfiguration().getAttributeDeclaration(att.getNodeName().getStructuredQName());
            if (decl != null)
            {
                SimpleType type = decl.getSimpleType();
                // Whitespace is tidied before validation, but the returned attribute keeps the
                // original value unless a shared instance replaces it.
                ValidationFailure err = type.validateContent(StringView.of(att.getValue()).tidy(),
                                                       getNamespaceResolver(),
                                                       getConfiguration().getConversionRules());
                if (err != null)
                {
                    err.setConstraintReference(1,
                                               "cvc-complex-type", "3");
                    err.setSchemaType(type);
                    reportValidationError(err, false, att.getLocation());
                }
                else
                {
                    // For user atomic types the value is replaced by a shared instance of the same
                    // string, so the copy keeps the attribute value.
                    if (type is UserAtomicType)
                    {
                        // create an AtomicValue as a proxy for the original attribute value, with a type annotation
                        value = ((UserAtomicType)type).getSharedInstance(value);
                    }
                    annotation = type;
                    ValueConstraint vc = decl.getFixedValueConstraint();
                    if (vc != null)
                    {
                        // The fixed-value check runs only after type validation succeeds, so one
                        // attribute gives at most one error.
                        if (!vc.testFixedValue(getConfiguration(), StringView.of(value).tidy(), type, getNamespaceResolver()))
                        {
                            AtomicSequence @fixed = decl.getFixedValue();
                            ValidationFailure err2 = new ValidationFailure(
                                    "The actual value " + Err.wrap(value, Err.VALUE) + " of attribute " +
                                            Err.wrap(att.getNodeName().getDisplayName(), Err.ATTRIBUTE) +
                                            " does not match the required fixed value " +
                                            (@fixed is AtomicValue ? Err.wrap(@fixed.getUnicodeStringValue(), Err.VALUE) : "")
                            );
                            err2.setConstraintReference(1,
                                    "cvc-au", "0");
                            err2.setSchemaType(type);
                            reportValidationError(err2, false, att.getLocation());
                        }
                    }
                }
            }
            return new AttributeInfo(att.getNodeName(),
                    annotation, value, att.getLocation(), att.getProperties());
        }

        /**
         * Handle a text node.
         *
         * @param chars The character content of the node.
         * @throws XPathException for example if this node is not allowed because the element is nilled
         */
        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // Text inside an element with xsi:nil set is reported before the characters are passed
            // on.
            checkNoCharactersWhenNil(locationId);
            base.characters(chars, locationId, properties);
        }
    }
}
