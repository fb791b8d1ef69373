using Saxon.Api;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{

    /**
     * Implement the extension function saxon:new-element, which can only be used in
     * the XSLT context, to manufacture a new element node from within the stylesheet.
     * This is intended for use in XSLT (which underwent a similar change in XSLT 3.0):
     * the ability to create orphan nodes from various pieces is intended to be available
     * for XQuery 4.0.
     */
    public class NewElement : SystemFunction
    {
        /**
         * Construct a new element node with the supplied name, whose content is the
         * supplied sequence of items.
         *
         * @param context       The dynamic XPath evaluation context
         * @param arguments     the arguments to the call()
         * @return a NodeInfo representing the formed element.
         */

        public override NodeInfo call(XPathContext context, Sequence[] arguments)
        {
            Builder builder = context.getController().makeBuilder();
            builder.setBaseURI(getStaticBaseUriString());
            var cco = new ComplexContentOutputter(builder);
            cco.setSystemId(getStaticBaseUriString());
            cco.setHostLanguage(HostLanguage.XSLT);
            // The outputter is opened before the start tag, and the element must be closed before
            // the builder root is read.
            cco.open();
            AtomicValue v = (AtomicValue)arguments[0].head();
            QNameValue qname;
            if (v is QNameValue)
            {
                qname = (QNameValue)arguments[0].head();
            }
            else
            {
                qname = new QNameValue(StructuredQName.fromLexicalQName(v.getStringValue(),
                    false, true, getRetainedStaticContext()), BuiltInAtomicType.QNAME);
            }
            cco.startElement(new FingerprintedQName(qname.getStructuredQName(), context.getNamePool()),
                    Untyped.getInstance(), Loc.NONE, 0);
            SequenceTool.supply(arguments[1].iterate(), it => { cco.append(it); });

            cco.endElement();
            cco.close();
            return builder.getCurrentRoot();
        }
    }
}
