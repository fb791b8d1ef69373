/*
 * Serializes a node to a string. The output settings come from the second argument: either a
 * string, or an xsl:output element. In a stylesheet, a string names an output declaration of the
 * stylesheet package. Elsewhere, the string is taken as the serialization method. The node is then
 * copied through a serializer that writes into an in-memory writer, and the text is returned.
 */
using System;
using System.IO;
using Saxon.Ejava.util;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.serialize;
using Saxon.Hej.str;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Ejavax.xml.transform.stream;

namespace Saxon.Eej.functions.extfn
{
    public class Serialize : SystemFunction
    {

        /**
         * Call the function.
         *
         * @param context   the evaluation context
         * @param arguments the values of the arguments, supplied as Sequences
         * @return the serialized form of the supplied node
         */

        public override StringValue call(XPathContext context, Sequence[] arguments) {
            NodeInfo node = (NodeInfo)arguments[0].head();
            // An empty first argument yields a zero-length string, without looking at the second
            // argument.
            if (node == null) {
                return StringValue.EMPTY_STRING;
            }

            Properties details = null;
            // Get the serializer properties
            SerializationProperties props;
            Item arg1 = arguments[1].head();
            if (arg1 is StringValue) {
                // The serialization properties are supplied as a literal string
                string format = arg1.getStringValue();
                PackageData pd = getRetainedStaticContext().getPackageData();
                // Only a stylesheet package holds named output declarations, so only there is the
                // string read as a QName.
                if (pd is StylesheetPackage) {
                    StructuredQName formatQName;
                    try {
                        // The lexical QName is resolved against the namespaces in the function's
                        // static context. A bad prefix or bad syntax is reported as an invalid
                        // format name.
                        formatQName = StructuredQName.fromLexicalQName(format, false, true, getRetainedStaticContext());
                    } catch (XPathException e) {
                        throw new XPathException("Invalid output format name " + format + ". " + e.Message);
                    }
                    details = ((StylesheetPackage) pd).getNamedOutputProperties(formatQName);
                    if (details == null) {
                        // A name with no matching output declaration in the package is an error,
                        // not a fallback to defaults.
                        throw new XPathException("Unknown output format " + format);
                    }
                    props = new SerializationProperties(details);
                } else {
                    props = new SerializationProperties();
                    // Outside a stylesheet, the string is used directly as the method, for example
                    // "xml" or "text".
                    props.setProperty("method", format);
                }

            } else if (arg1 is NodeInfo && ((NodeInfo)arg1).getNodeKind() == Saxon.Hej.type.Type.ELEMENT
                                        && ((NodeInfo)arg1).getURI().Equals(NamespaceConstant.XSLT) 
                                        && ((NodeInfo)arg1).getLocalPart().Equals("output")) {
                details = new Properties();
                // The attributes of the xsl:output element are evaluated into properties, in the
                // same way as for a result document.
                ResultDocument.processXslOutputElement((NodeInfo)arg1, details, context);
                props = new SerializationProperties(details);

            } else {
                // Any other item, including an element that is not xsl:output, is rejected.
                throw new XPathException("The second argument of saxon:serialize must either be a string literal, or an xsl:output element");
            }

            StringWriter writer = new StringWriter();
            SerializerFactory sf = context.getConfiguration().getSerializerFactory();
            PipelineConfiguration newpipe = context.getController().makePipelineConfiguration();
            // The new pipeline is given the caller's context.
            newpipe.setXPathContext(context);
            Receiver receiver = sf.getReceiver(new StreamResult(writer), props, newpipe);
            receiver.open();
            node.copy(receiver, 6, Loc.NONE);
            receiver.close();
            // The writer is read only after close(), once the serializer pipeline has finished
            // with it.
            string content = writer.ToString();
            return new StringValue(content);
        }
    }
}
