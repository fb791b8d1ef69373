/*
 * Re-indents the event stream of an HTML or XHTML serializer before passing it to the next
 * receiver. A start tag, end tag, comment or processing instruction may be preceded by a newline
 * and spaces, and whitespace-only text next to block-level tags is dropped. The kinds stack
 * records how each open element was classified, so endElement can undo the counters that
 * startElement raised. afterTag, justStarted and anythingWritten decide whether a break is due at
 * the current point.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.util;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.serialize
{
    /// <summary>
    /// HTML and XHTML indenter that honours saxon:indent-spaces: block-level elements start on a
    /// new line, indented by that many spaces per level (3 by default). Inline elements, and
    /// everything inside formatted elements (pre, script, style, textarea), are left as they are.
    /// For the html method element names are matched without regard to case; for xhtml and
    /// xhtml5 they must be lower case.
    /// </summary>
    public class HTMLIndenterPE : HTMLIndenter
    {
        /// <summary>
        /// Elements in this set never get a line break before them, and anything opened inside them
        /// also counts as inline, so their content stays on the line as written.
        /// </summary>
        private static readonly HashSet<string> inlineElements = new HashSet<string>
        {
            "a", "abbr", "acronym", "applet", "b", "basefont", "bdi", "bdo", "big", "br", "button", "cite", "code",
            "data", "del", "dfn", "em", "embed", "font", "i", "iframe", "img", "input", "ins", "kbd", "label", "map",
            "mark", "meter", "object", "output", "progress", "q", "ruby", "s", "samp", "select", "small", "span",
            "strike", "strong", "sub", "sup", "time", "tt", "u", "var", "wbr", "option", "title"
        };

        /// <summary>
        /// Elements in this set open a region in which no whitespace is added or removed, whatever
        /// they contain.
        /// </summary>
        private static readonly HashSet<string> formattedElements = new HashSet<string>
        {
            "pre", "script", "style", "textarea", "xmp"
        };

        /// <summary>
        /// Spaces per nesting level; with the default 3, an element at level 2 is preceded by a
        /// newline and 6 spaces.
        /// </summary>
        private int indentSpaces = 3;
        private int level = 0;
        private int inlineDepth = 0;
        private int formattedDepth = 0;
        /// <summary>
        /// True right after a non-inline start or end tag, a comment or a processing instruction.
        /// Text clears it, so a block element that follows text gets no break and mixed content is
        /// left unchanged.
        /// </summary>
        private bool afterTag = false;
        private bool anythingWritten = false;
        /// <summary>
        /// True from a start tag until the element gets content; endElement uses it to keep the end
        /// tag of an empty element on the same line.
        /// </summary>
        private bool justStarted = false;
        private readonly Stack<int> kinds = new Stack<int>();
        private const int BLOCK = 0, INLINE = 1, FORMATTED = 2;

        public HTMLIndenterPE(Receiver next, string method) : base(next, method)
        {
        }

        public override void setOutputProperties(Properties props)
        {
            base.setOutputProperties(props);
            string s = props == null ? null : props.getProperty("{http://saxon.sf.net/}indent-spaces");
            // Reset before parsing so that a later call with the property missing or unparsable
            // falls back to 3 and does not keep an earlier width.
            indentSpaces = 3;
            if (s != null)
            {
                try
                {
                    indentSpaces = Utils.ParseInt(Whitespace.trim(s));
                }
                catch (FormatException)
                {
                    indentSpaces = 3;
                }
            }
        }

        private int classify(NodeName name)
        {
            string local = name.getLocalPart();
            // For html the name is lowercased before lookup, so DIV and div are classified alike.
            // For other methods only elements in no namespace or in the XHTML namespace are looked
            // up; the rest count as inline and are never indented.
            if (method == "html")
            {
                local = local.ToLowerInvariant();
            }
            else if (name.getURI() != "" && name.getURI() != "http://www.w3.org/1999/xhtml")
            {
                return INLINE;
            }
            if (formattedElements.Contains(local))
            {
                return FORMATTED;
            }
            return inlineElements.Contains(local) ? INLINE : BLOCK;
        }

        private void indent(Location location)
        {
            // A break is written only after something has been output, outside inline and
            // formatted regions, and right after a tag, comment or processing instruction.
            if (anythingWritten && inlineDepth == 0 && formattedDepth == 0 && afterTag)
            {
                nextReceiver.characters(StringView.of("\n" + new string(' ', level * indentSpaces)),
                    location ?? Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.NONE);
            }
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            int kind = classify(elemName);
            if (kind != INLINE)
            {
                // The break comes before the start tag is passed on and before level is raised, so
                // the tag sits at its parent's depth. A child of the outermost element gets 3
                // spaces, and the outermost element gets no break at all.
                indent(location);
            }
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
            kinds.Push(kind);
            if (kind == FORMATTED)
            {
                formattedDepth++;
            }
            else if (kind == INLINE || inlineDepth > 0)
            {
                inlineDepth++;
            }
            level++;
            afterTag = kind != INLINE;
            anythingWritten = true;
            justStarted = true;
        }

        public override void endElement()
        {
            // level is lowered first so that the end tag lines up with its start tag.
            level--;
            int kind = kinds.Count > 0 ? kinds.Pop() : BLOCK;
            if (kind == FORMATTED)
            {
                formattedDepth--;
            }
            else if (inlineDepth > 0)
            {
                inlineDepth--;
            }
            else if (!justStarted)
            {
                // an element with no content keeps its end tag on the same line
                indent(null);
            }
            nextReceiver.endElement();
            afterTag = kind != INLINE;
            justStarted = false;
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (formattedDepth == 0 && inlineDepth == 0 && afterTag && Whitespace.isAllWhite(chars))
            {
                // whitespace next to a block-level tag is replaced by the indentation
                return;
            }
            nextReceiver.characters(chars, locationId, properties);
            afterTag = false;
            justStarted = false;
            anythingWritten = true;
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            indent(locationId);
            nextReceiver.comment(chars, locationId, properties);
            afterTag = true;
            justStarted = false;
            anythingWritten = true;
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            indent(locationId);
            nextReceiver.processingInstruction(target, data, locationId, properties);
            afterTag = true;
            justStarted = false;
            anythingWritten = true;
        }
    }
}
