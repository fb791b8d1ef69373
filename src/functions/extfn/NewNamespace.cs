using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;

namespace Saxon.Eej.functions.extfn
{
    /**
     * Implement the extension function saxon:new-namespace, which can only be used in
     * the XSLT context, to manufacture a new namespace node from within the stylesheet.
     * This is intended for use in XSLT (which underwent a similar change in XSLT 3.0):
     * the ability to create orphan nodes from various pieces is intended to be available
     * for XQuery 4.0.
     */
    public class NewNamespace : SystemFunction
    {

        /**
         * Construct a new parentless namespace node from the supplied prefix and URI.
         *
         * @param context       The dynamic XPath evaluation context
         * @param arguments     The actual arguments passed to the function
         * @return a NodeInfo representing the formed namespace node.
         * @throws XPathException for example if the argument is of the wrong type
         */

        public override NodeInfo call(XPathContext context, Sequence[] arguments)
        {
            Orphan ns = new Orphan(context.getConfiguration());
            ns.setNodeKind(Saxon.Hej.type.Type.NAMESPACE);
            string prefix = arguments[0].head().getStringValue();
            // An empty prefix fails this NCName check, so a default namespace node cannot be made
            // this way.
            if (!NameChecker.isValidNCName(StringTool.codePoints(prefix)))
            {
                throw new XPathException("Name of namespace node must be a valid NCName: " + prefix, "FORG0001");
            }
            // A namespace node's name is its prefix, with no namespace URI.
            ns.setNodeName(new FingerprintedQName("", "", prefix));
            ns.setStringValue(arguments[1].head().getUnicodeStringValue());
            return ns;
        }

    }
}
