/*
 * Implements a system function that parses a string as an XML fragment and returns the root node
 * of a Saxon tree built from it. A leading XML text declaration is checked first; then the text is
 * read by a .NET reader in fragment mode, fed through a pull provider, and built by the
 * configuration.
 */
using System;
using System.Xml;
using Saxon.Hej.expr;
using System.Impl.Helpers;
using Saxon.Ejava.lang;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pull;
using Saxon.Impl.Dom;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Configuration = Saxon.Hej.Configuration;

namespace Saxon.Impl.Helpers
{

    public class ParseXmlFragment : SystemFunction {

        public override Sequence call(XPathContext context, Sequence[] arguments) {

            Configuration config = context.getController().getConfiguration();
            AtomicValue av = (AtomicValue)arguments[0].head();
            // An empty first argument gives an empty sequence instead of a parse.
            if (av == null) {
                return EmptySequence.getInstance();
            }
            String input = av.getStringValue();
            PullSource pullSource;
            // For '<?xml version="1.0" encoding="utf-8"?><a/>', procData is ' version="1.0"
            // encoding="utf-8"'. An encoding pseudo-attribute must be present and standalone must
            // be absent, else FODC0006 is raised.
            if (input.StartsWith("<?xml")) {
                int end = input.IndexOf("?>", StringComparison.InvariantCulture);
                if (end > 0) {
                    String procData = input.Substring(5, end - 5);
                    if (ProcInstParser.getPseudoAttribute(procData, "encoding") == null) {
                        throw new XPathException(
                            "Encoding attribute in XML fragment declaration is required",
                            "FODC0006");
                    }

                    if (ProcInstParser.getPseudoAttribute(procData, "standalone") != null) {
                        throw new XPathException(
                            "Standalone attribute in XML fragment declaration is not allowed",
                            "FODC0006");
                    }
                }
            }

            // Parsing with XmlNodeType.Element context accepts content with several top-level
            // nodes or bare text.
            XmlTextReader xtr = new XmlTextReader(
                input, XmlNodeType.Element, new XmlParserContext(null, null, null, XmlSpace.None)) { Normalization = true };
            DotNetPullProvider pr = new DotNetPullProvider(xtr);
            pr.AcceptFragment = true;
            pullSource = new PullSource(pr);
            TreeInfo doc = config.buildDocumentTree(pullSource);
            return doc.getRootNode();
        }

    }
}
