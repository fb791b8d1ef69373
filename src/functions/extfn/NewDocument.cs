using Saxon.Api;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Eej.functions.extfn
{

    /**
     * Implement the extension function saxon:new-document, which can only be used in
     * the XSLT context, to manufacture a new document node from within the stylesheet.
     * This is intended for use in XSLT (which underwent a similar change in XSLT 3.0):
     * the ability to create orphan nodes from various pieces is intended to be available
     * for XQuery 4.0.
     */
    public class NewDocument : SystemFunction
    {
        /**
         * Construct a new document node whose content is the supplied sequence of items.
         *
         * @param context       The dynamic XPath evaluation context
         * @param arguments     The actual arguments passed to the function
         * @return a NodeInfo representing the formed document node.
         * @throws XPathException for example if the argument is of the wrong type
         */

        public override NodeInfo call(XPathContext context, Sequence[] arguments)
        {
            // Content goes through a complex content outputter, which applies XSLT rules for
            // merging adjacent text and for attributes that appear too late.
            Builder builder = context.getController().makeBuilder();
            builder.setBaseURI(getStaticBaseUriString());
            var cco = new ComplexContentOutputter(builder);
            cco.setSystemId(getStaticBaseUriString());
            cco.setHostLanguage(HostLanguage.XSLT);
            cco.open();
            // The document is opened before the content is added and closed after it; the
            // builder's root is read only once the outputter has been closed.
            cco.startDocument(0);
            SequenceTool.supply(arguments[0].iterate(), it => { cco.append(it); });
            cco.endDocument();
            cco.close();
            return builder.getCurrentRoot();
        }
    }
}
