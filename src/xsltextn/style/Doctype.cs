/*
 * Evaluates the content and appends the declaration text to one StringBuilder, walking each node
 * through writeNode and writeElement. The result goes out as a single characters event with
 * escaping disabled. writeNode dispatches on node kind and writeElement on the local name of each
 * DTD element. The doctype case builds its internal subset in a second buffer so that the brackets
 * appear only when the subset is nonempty. Each malformed description is reported through fail,
 * which attaches the instruction's location.
 */
using System.Collections.Generic;
using System.Text;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.xsltextn.style
{
    /// <summary>
    /// The compiled saxon:doctype instruction. Its content builds a description of a document
    /// type declaration as elements in the namespace http://saxon.sf.net/dtd (dtd:doctype with
    /// name, system and public attributes, holding dtd:element, dtd:attlist with dtd:attribute,
    /// dtd:entity and dtd:notation); the declaration is written to the output as unescaped text.
    /// Text nodes in the description are copied as they are.
    /// </summary>
    public class Doctype : Instruction
    {
        /// <summary>
        /// Every element in the description must be in this namespace, or writeElement fails.
        /// </summary>
        public const string DTD_NAMESPACE = "http://saxon.sf.net/dtd";

        private readonly Operand contentOp;

        public Doctype(Expression content)
        {
            contentOp = new Operand(this, content, OperandRole.SAME_FOCUS_ACTION);
        }

        public Expression getContent()
        {
            return contentOp.getChildExpression();
        }

        public override IEnumerable<Operand> operands()
        {
            return contentOp;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            Doctype d = new Doctype(getContent().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, d);
            return d;
        }

        public override bool mayCreateNewNodes()
        {
            return false;
        }

        public override TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            StringBuilder sb = new StringBuilder();
            SequenceIterator iter = getContent().iterate(context);
            Item item;
            while ((item = iter.next()) != null)
            {
                if (item is NodeInfo node)
                {
                    writeNode(node, sb);
                }
                else
                {
                    // Atomic items are appended as their string values with no separator, so 1
                    // followed by 2 gives 12.
                    sb.Append(item.getStringValue());
                }
            }
            // Escaping is disabled so that the angle brackets and quotes of the declaration reach
            // the output as written, not as entity references.
            output.characters(StringView.of(sb.ToString()), getLocation(), ReceiverOption.DISABLE_ESCAPING);
            return null;
        }

        private void writeNode(NodeInfo node, StringBuilder sb)
        {
            switch (node.getNodeKind())
            {
                case Type.DOCUMENT:
                    foreach (NodeInfo child in node.children())
                    {
                        writeNode(child, sb);
                    }
                    break;
                case Type.TEXT:
                    // Text is appended verbatim, so whitespace between DTD elements is kept in the
                    // output.
                    sb.Append(node.getStringValue());
                    break;
                case Type.ELEMENT:
                    writeElement(node, sb);
                    break;
                default:
                    // comments and processing instructions in the description are ignored
                    break;
            }
        }

        private XPathException fail(string message)
        {
            // The exception is returned rather than thrown, so each caller writes throw fail(...)
            // and the compiler sees that the path ends there.
            XPathException err = new XPathException(message);
            err.setLocation(getLocation());
            return err;
        }

        private string requiredAttribute(NodeInfo element, string name)
        {
            // Attributes are looked up in no namespace; an empty value passes, and only an absent
            // one fails.
            string value = element.getAttributeValue("", name);
            if (value == null)
            {
                throw fail("saxon:doctype: dtd:" + element.getLocalPart() + " must have a " + name + " attribute");
            }
            return value;
        }

        private static string quoted(string value)
        {
            // Double quotes are used unless the value holds one: a"b becomes 'a"b', while ab
            // becomes "ab".
            return value.Contains('"') ? "'" + value + "'" : "\"" + value + "\"";
        }

        private static void writeExternalId(NodeInfo element, StringBuilder sb)
        {
            string system = element.getAttributeValue("", "system");
            string publicId = element.getAttributeValue("", "public");
            // With public="p" and system="s.dtd" this appends PUBLIC "p" "s.dtd". System alone
            // gives SYSTEM "s.dtd", and with neither attribute nothing is appended.
            if (publicId != null)
            {
                sb.Append(" PUBLIC ").Append(quoted(publicId));
                if (system != null)
                {
                    sb.Append(' ').Append(quoted(system));
                }
            }
            else if (system != null)
            {
                sb.Append(" SYSTEM ").Append(quoted(system));
            }
        }

        private void writeElement(NodeInfo element, StringBuilder sb)
        {
            // Elements outside the DTD namespace, such as XHTML or no-namespace elements, are
            // errors and are not copied.
            if (element.getURI() != DTD_NAMESPACE)
            {
                throw fail("saxon:doctype: element " + element.getDisplayName() +
                    " is not in the namespace " + DTD_NAMESPACE);
            }
            switch (element.getLocalPart())
            {
                case "doctype":
                    {
                        sb.Append("<!DOCTYPE ").Append(requiredAttribute(element, "name"));
                        writeExternalId(element, sb);
                        // The children go into a separate buffer so that the bracketed internal
                        // subset is written only when they produce text; whitespace-only text
                        // children are enough to produce it.
                        StringBuilder subset = new StringBuilder();
                        foreach (NodeInfo child in element.children())
                        {
                            writeNode(child, subset);
                        }
                        if (subset.Length > 0)
                        {
                            // Example: name="html" system="s.dtd" with no children gives <!DOCTYPE
                            // html SYSTEM "s.dtd"> followed by a newline.
                            sb.Append(" [\n").Append(subset).Append(']');
                        }
                        sb.Append(">\n");
                        break;
                    }
                case "element":
                    // The content model is copied as given: name="p" content="(#PCDATA)" gives
                    // <!ELEMENT p (#PCDATA)>.
                    sb.Append("<!ELEMENT ").Append(requiredAttribute(element, "name")).Append(' ')
                      .Append(requiredAttribute(element, "content")).Append(">\n");
                    break;
                case "attlist":
                    {
                        sb.Append("<!ATTLIST ").Append(requiredAttribute(element, "element"));
                        foreach (NodeInfo child in element.children())
                        {
                            // Text and other non-element children of dtd:attlist are ignored.
                            if (child.getNodeKind() == Type.ELEMENT)
                            {
                                if (child.getURI() != DTD_NAMESPACE || child.getLocalPart() != "attribute")
                                {
                                    throw fail("saxon:doctype: dtd:attlist may contain only dtd:attribute elements");
                                }
                                // Each attribute definition goes on its own line, indented by
                                // three spaces, giving for example <!ATTLIST p, a newline, then id
                                // ID #IMPLIED>. value is copied unquoted, so a default literal
                                // must carry its own quotes.
                                sb.Append("\n   ").Append(requiredAttribute(child, "name"))
                                  .Append(' ').Append(requiredAttribute(child, "type"))
                                  .Append(' ').Append(requiredAttribute(child, "value"));
                            }
                        }
                        sb.Append(">\n");
                        break;
                    }
                case "attribute":
                    // dtd:attlist writes its dtd:attribute children itself, so an attribute
                    // element reached here stands outside an attlist.
                    throw fail("saxon:doctype: dtd:attribute must be inside dtd:attlist");
                case "entity":
                    {
                        sb.Append("<!ENTITY ");
                        // Only the exact value yes marks a parameter entity, which is written with
                        // % before the name.
                        if ("yes" == element.getAttributeValue("", "parameter"))
                        {
                            sb.Append("% ");
                        }
                        sb.Append(requiredAttribute(element, "name"));
                        string system = element.getAttributeValue("", "system");
                        string publicId = element.getAttributeValue("", "public");
                        // A system or public attribute makes the entity external, and only then is
                        // a notation added as NDATA. Otherwise the element's string value, the
                        // text of all its descendants, becomes the quoted replacement text;
                        // name="v" with text 1.0 gives <!ENTITY v "1.0">.
                        if (system != null || publicId != null)
                        {
                            writeExternalId(element, sb);
                            string notation = element.getAttributeValue("", "notation");
                            if (notation != null)
                            {
                                sb.Append(" NDATA ").Append(notation);
                            }
                        }
                        else
                        {
                            sb.Append(' ').Append(quoted(element.getStringValue()));
                        }
                        sb.Append(">\n");
                        break;
                    }
                case "notation":
                    sb.Append("<!NOTATION ").Append(requiredAttribute(element, "name"));
                    // The external identifier is optional here; with neither attribute the
                    // declaration is just <!NOTATION name>.
                    writeExternalId(element, sb);
                    sb.Append(">\n");
                    break;
                default:
                    throw fail("saxon:doctype: unknown element dtd:" + element.getLocalPart());
            }
        }

        public override void export(ExpressionPresenter destination)
        {
            destination.startElement("doctype", (Expression)this);
            // The content is exported as the only child of the doctype element, with no child role
            // set.
            getContent().export(destination);
            destination.endElement();
        }
    }
}
