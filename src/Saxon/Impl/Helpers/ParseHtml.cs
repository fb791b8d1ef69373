/*
 * Implements a system function that parses its first argument as HTML with HtmlAgilityPack and
 * returns the parsed document wrapped as a Saxon tree, using the function's static base URI and
 * the controller's configuration.
 */
using Saxon.Hej.expr;
using Saxon.Impl.Dom;
using Saxon.Hej.functions;
using HtmlAgilityPack;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Configuration = Saxon.Hej.Configuration;

namespace Saxon.Impl.Helpers
{
    public class ParseHtml : SystemFunction {

        public override Sequence call(XPathContext context, Sequence[] arguments) {

            Configuration config = context.getController().getConfiguration();
            // Only the first item of the first argument is read; it is cast straight to an atomic
            // value.
            AtomicValue av = (AtomicValue)arguments[0].head();

            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(av.getStringValue());

            return new HtmlDocumentWrapper(document, getStaticBaseUriString(), config);
        }
    }
}
