using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /**
     * Implement the extension function saxon:new-attribute, which can only be used in
     * the XSLT context, to manufacture a new attribute node from within the stylesheet.
     * This is intended for use in XSLT (which underwent a similar change in XSLT 3.0):
     * the ability to create orphan nodes from various pieces is intended to be available
     * for XQuery 4.0.
     */
    public class NewAttribute : SystemFunction
    {
        /**
         * Construct a new parentless attribute node from the supplied name and value.
         *
         * @param context       The dynamic XPath evaluation context
         * @param arguments     The actual arguments passed to the function
         * @return a NodeInfo representing the formed attribute.
         * @throws XPathException for example if the argument is of the wrong type
         */

        public override NodeInfo call(XPathContext context, Sequence[] arguments)
        {
            Orphan att = new Orphan(context.getConfiguration());
            att.setNodeKind(Saxon.Hej.type.Type.ATTRIBUTE);
            AtomicValue v = (AtomicValue)arguments[0].head();
            StructuredQName qname;
            // A string name is resolved using the namespaces in scope at the call.
            if (v is QNameValue)
            {
                qname = ((QNameValue)arguments[0].head()).getStructuredQName();
            }
            else
            {
                qname = StructuredQName.fromLexicalQName(v.getStringValue(),
                        false, true, getRetainedStaticContext());
            }
            string prefix = qname.getPrefix();
            string localName = qname.getLocalPart();
            string uri = qname.getURI();


            // An unprefixed name "xmlns" would clash with a namespace declaration.
            if (localName.Equals("xmlns") && uri.Length == 0)
            {
                throw new XPathException("Invalid attribute name: xmlns", "XQDY0044");
            }

            // Without a namespace an attribute cannot keep a prefix.
            if (uri.Length == 0 && prefix.Length != 0)
            {
                prefix = "";
            }
            if (prefix.Equals("xmlns"))
            {
                prefix = "";
            }
            // A namespaced attribute needs a prefix; "ns0" is used when the name pool offers none.
            if (prefix.Length == 0 && uri.Length != 0)
            {
                prefix = context.getNamePool().suggestPrefixForURI(uri);
                if (prefix == null)
                {
                    prefix = "ns0";
                }
            }

            // Fails when only one of the xml prefix and the xml namespace is present.
            if (uri.Equals(NamespaceConstant.XML) != "xml".Equals(prefix))
            {
                throw new XPathException("The xml prefix and namespace can only be used together", "XTDE0835");
            }

            qname = new StructuredQName(prefix, uri, localName);

            att.setNodeName(new FingerprintedQName(qname, context.getNamePool()));
            Item node = arguments[1].head();
            // An empty value gives an attribute with an empty string value.
            att.setStringValue(node == null ? EmptyUnicodeString.getInstance() : node.getUnicodeStringValue());
            return att;
        }
    }
}
