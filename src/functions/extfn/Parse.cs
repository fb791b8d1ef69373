using System;
using System.Collections.Generic;
using System.IO;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.Config;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Parses a string of lexical XML into a new document tree, with optional parse settings
    /// supplied as a map.
    /// </summary>
    public class Parse : SystemFunction
    {
        /**
         * Supporting code for saxon:parse
         * The method takes a lexical XML document as input (specified as the value of the first
         * argument) and returns the root of the parsed tree as output.
         *
         * @param context The XPath dynamic evaluation context
         * @param arguments Array of arguments supplied to the function
         * @return Tree representation of the parsed document
         * @throws XPathException in the event of failure
         */

        public override NodeInfo call(XPathContext context, Sequence[] arguments)
        {

            Controller c = context.getController();
            Configuration config = c.getConfiguration();

            Saxon.Ejavax.xml.transform.Source forParser = new StreamSource(new StringReader(((AtomicValue)arguments[0].head()).getStringValue()), getStaticBaseUriString());

            IDictionary<string, Sequence> details;
            ParseOptions po;

            // With one argument there is no options map, so default parse options and an empty
            // details map are used.
            if (arguments.Length == 1) {
                details = new Dictionary<string, Sequence>();
                po = new ParseOptions();
            } else {
                OptionsParameter optionDetails = getDetails().optionDetails;
                details = optionDetails.processSuppliedOptions((MapItem)arguments[1].head(), context);
                po = Doc_2.setParseOptions(getRetainedStaticContext(), details, context);
            }

            // A "base-uri" option, when present and non-empty, replaces the static base URI as the
            // document's system ID.
            Sequence baseUri = MapUtils.Get(details, "base-uri");
            if (baseUri == null || baseUri.head() == null) {
                forParser.setSystemId(getStaticBaseUriString());
            } else {
                forParser.setSystemId(baseUri.head().getStringValue());
            }

            

            Builder builder = c.makeBuilder();
            if(builder is TinyBuilder) ((TinyBuilder)builder).setStatistics(config.getTreeStatistics().FN_PARSE_STATISTICS);
            Receiver target = builder;

            PackageData pd = getRetainedStaticContext().getPackageData();

            // Space stripping is set here only when the options map gives no "strip-space" entry;
            // a stylesheet package supplies its own rule and may also strip type annotations.
            Sequence whiteSpaceOption = MapUtils.Get(details, "strip-space");
            if (whiteSpaceOption == null) {
                if (pd is StylesheetPackage) {
                    po.setSpaceStrippingRule(((StylesheetPackage) pd).getSpaceStrippingRule());
                    if (((StylesheetPackage) pd).isStripsTypeAnnotations()) {
                        target = config.getAnnotationStripper(target);
                    }
                } else {
                    // Outside a stylesheet, only ignorable whitespace is stripped.
                    po.setSpaceStrippingRule(IgnorableSpaceStrippingRule.getInstance());
                }
            }

            po.setErrorReporter(context.getController().getErrorReporter());

            setXMLReader(config, po);

            // The annotation stripper may wrap the builder, so the wrapper must share the
            // builder's pipeline configuration.
            target.setPipelineConfiguration(builder.getPipelineConfiguration());

            Sender.send(forParser, target, po);
            NodeInfo doc = builder.getCurrentRoot();
            // The root is read before reset, because reset clears the builder's current tree.
            builder.reset();
            return doc;
        }

        /// <summary>
        /// Set low-level XML reader features (therefore implementation-specific)
        /// </summary>
        /// <param name="config">The Saxon configuration</param>
        /// <param name="source">An XMLReader to be used for parsing</param>
        /**
         * Set low-level XML reader features (therefore implementation-specific)
         *
         * @param config The Saxon configuration
         * @param source An XMLReader to be used for parsing
         */
        protected internal void setXMLReader(Configuration config, ParseOptions source)
        {
        }
    }
}
