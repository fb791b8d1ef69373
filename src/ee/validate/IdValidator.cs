/*
 * Checks ID and IDREF constraints using the type annotations on the passing events. Attributes are
 * checked when their element starts. Element content of ID or IDREF type is gathered until the
 * element ends. IDREF tokens are only queued, and are resolved against the collected IDs at
 * endDocument, because a reference may come before its ID. All state is reset at startDocument.
 */
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// A stage after the validators that checks the ID and IDREF constraints of a document, using
    /// the type annotations the validators have attached. Every value of type xs:ID (on an
    /// attribute, or the content of an element) must be unique in the document; every value of
    /// type xs:IDREF or xs:IDREFS must match an ID somewhere in the document, which can only be
    /// checked at the end of the document.
    /// </summary>
    public class IdValidator : ValidatingFilter
    {
        /// <summary>
        /// Holds the whitespace-trimmed ID values seen so far in the document. Adding one that is
        /// already present is the uniqueness failure.
        /// </summary>
        private readonly HashSet<string> ids = new HashSet<string>();
        /// <summary>
        /// Holds each IDREF token with a saved location, so that a failure found at the end of the
        /// document can still point to where the reference was.
        /// </summary>
        private readonly List<KeyValuePair<string, Location>> references = new List<KeyValuePair<string, Location>>();
        /// <summary>
        /// Holds one entry per open element, pushed for every element so that each endElement pops
        /// its own entry. Only entries with a text buffer gather content.
        /// </summary>
        private readonly Stack<ElementText> elements = new Stack<ElementText>();

        private sealed class ElementText
        {
            internal SchemaType type;
            internal Location location;
            internal System.Text.StringBuilder text;
        }

        public IdValidator(Receiver next) : base(next)
        {
        }

        public override void startDocument(int properties)
        {
            ids.Clear();
            references.Clear();
            elements.Clear();
            nextReceiver.startDocument(properties);
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                                          NamespaceMap namespaces, Location location, int properties)
        {
            foreach (AttributeInfo att in attributes)
            {
                SimpleType attType = att.getType();
                if (attType != null)
                {
                    // An attribute with no location of its own is reported at its element's
                    // location.
                    check(attType, att.getValue(), att.getLocation() ?? location);
                }
            }
            ElementText et = new ElementText();
            if (type != null && (type.isIdType() || type.isIdRefType()))
            {
                et.type = type;
                // A saved copy is kept because the location is used at endElement, after this
                // event has been handled.
                et.location = location.saveLocation();
                et.text = new System.Text.StringBuilder();
            }
            elements.Push(et);
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // Text goes only to the innermost open element. For an ID-typed element that has child
            // elements, the text inside those children is not included in its value.
            if (elements.Count != 0 && elements.Peek().text != null)
            {
                elements.Peek().text.Append(chars.ToString());
            }
            nextReceiver.characters(chars, locationId, properties);
        }

        public override void endElement()
        {
            ElementText et = elements.Pop();
            if (et.text != null)
            {
                check(et.type, et.text.ToString(), et.location);
            }
            nextReceiver.endElement();
        }

        private void check(SchemaType type, string value, Location location)
        {
            if (type.isIdType())
            {
                string id = Whitespace.trim(value);
                // Values are trimmed first, so " a1 " and "a1" count as the same ID and fail as
                // duplicates.
                if (!ids.Add(id))
                {
                    ValidationFailure failure = new ValidationFailure(
                        "The ID value " + Err.wrap(id, Err.VALUE) + " is not unique in the document");
                    failure.setConstraintReference(1, "cvc-id", "2");
                    reportValidationError(failure, false, location);
                }
            }
            else if (type.isIdRefType())
            {
                Location loc = location == null ? Loc.NONE : location.saveLocation();
                // The value is split on space, tab, newline and carriage return, dropping empty
                // pieces. For example, "a  b\nc" yields three references, each of which must match
                // an ID.
                foreach (string token in value.Split(new[] { ' ', '\t', '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    references.Add(new KeyValuePair<string, Location>(token, loc));
                }
            }
        }

        public override void endDocument()
        {
            // Each queued token is checked on its own, so a missing ID referenced three times is
            // reported three times.
            foreach (var reference in references)
            {
                if (!ids.Contains(reference.Key))
                {
                    ValidationFailure failure = new ValidationFailure(
                        "There is no ID value matching the IDREF value " + Err.wrap(reference.Key, Err.VALUE));
                    failure.setConstraintReference(1, "cvc-id", "1");
                    reportValidationError(failure, false, reference.Value);
                }
            }
            // The ID set is kept until the next startDocument clears it.
            references.Clear();
            nextReceiver.endDocument();
        }
    }
}
