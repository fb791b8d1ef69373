/*
 * Runs a compiled stylesheet, passed as a wrapped external object, against a source node. It
 * returns the root of the result tree, or an empty sequence. Each call creates a new controller
 * from the prepared stylesheet. Stylesheet parameters are gathered from the optional third
 * argument, which may hold nodes or maps. Templates are applied to the source, and the output is
 * built into a tree by the caller's builder. Transformer exceptions are turned into XPath
 * exceptions.
 */
using System;
using System.Collections.Generic;
using Saxon.Eej.functions.extfn;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.extfn
{
    public class TransformFn : SystemFunction {
        /**
         * Call the function
         *
         * @param context   the XPath evaluation context
         * @param arguments the arguments to the function
         * @return the result of the function call
         * @throws XPathException if something goes wrong in the XSLT transformation
         */

        public override Sequence call(XPathContext context, Sequence[] arguments) {
            try {
                AnyExternalObject stylesheetObject = (AnyExternalObject) arguments[0].head();
                // An empty stylesheet argument or an empty source gives an empty result, and no
                // transformation runs.
                if (stylesheetObject == null) {
                    return EmptySequence.getInstance();
                }
                PreparedStylesheet pss = (PreparedStylesheet) stylesheetObject.getWrappedObject();
                NodeInfo source = (NodeInfo) arguments[1].head();
                if (source == null) {
                    return EmptySequence.getInstance();
                }
                XsltController transformer = pss.newController();
                GlobalParameterSet initialTemplateParams = new GlobalParameterSet();
                if (arguments.Length == 3) {
                    SequenceIterator paramSeq = arguments[2].iterate();

                    Item param;
                    while ((param = paramSeq.next()) != null) {
                        if (param is NodeInfo) {
                            switch (((NodeInfo)param).getNodeKind()) {
                                case Saxon.Hej.type.Type.DOCUMENT:
                                {
                                    // For a document node, each child element becomes one
                                    // parameter, named after the element, with its atomized value.
                                    // Children that are not elements are skipped.
                                    foreach (NodeInfo child in ((NodeInfo)param)
                                        .children(NodeKindTest.ELEMENT)) {
                                        setTransformerParameter(child, initialTemplateParams);
                                    }

                                    break;
                                }
                                case Saxon.Hej.type.Type.ELEMENT:
                                case Saxon.Hej.type.Type.ATTRIBUTE:
                                {
                                    setTransformerParameter(param, initialTemplateParams);
                                    break;
                                }
                                default:
                                    throw new XPathException(
                                        "Parameters passed to saxon:transform() must be element, attribute, or document nodes");
                            }
                        } else if (param is MapItem) {
                            // Map entries supply parameters directly. A string key becomes a
                            // no-namespace name, and a QName key is used as it is. Entries with
                            // any other key type are skipped without an error.
                            foreach (KeyValuePair kvp in ((MapItem)param)
                                .keyValuePairs()) {
                                AtomicValue key = kvp.key;
                                // The map value is materialized, so the parameter holds the full
                                // sequence, not an atomized value.
                                GroundedValue value = kvp.value.materialize();
                                if (key is StringValue) {
                                    initialTemplateParams.put(new StructuredQName("", "", key.getStringValue()), value);
                                } else if (key is QNameValue) {
                                    initialTemplateParams.put(((QNameValue)key).getStructuredQName(), value);
                                }
                            }
                        } else {
                            // Atomic values and other non-node, non-map items are rejected.
                            throw new XPathException("Parameters passed to saxon:transform() must be nodes");
                        }
                    }
                }

                Builder b = context.getController().makeBuilder();
                if(b is TinyBuilder) ((TinyBuilder)b).setStatistics(context.getConfiguration().getTreeStatistics().RESULT_TREE_STATISTICS);
                // This is set before initializeController, so that the function conversion rules
                // apply to the parameters passed in there.
                transformer.setApplyFunctionConversionRulesToExternalVariables(true);
                // The controller is initialized with all collected parameters before templates are
                // applied.
                transformer.initializeController(initialTemplateParams);
                // The source node is the initial match selection. Results go through a
                // TreeReceiver into the builder b.
                transformer.applyTemplates(source, new TreeReceiver(b));

                NodeInfo root = b.getCurrentRoot();
                // No result tree root gives an empty sequence instead of a node.
                if (root == null) {
                    return EmptySequence.getInstance();
                } else {
                    return root;
                }
            } catch (TransformerException e) {
                throw XPathException.makeXPathException(e);
            }
        }

        /// <summary>
        /// Names a parameter after the element or attribute, and gives it that node's atomized
        /// value.
        /// </summary>
        private static void setTransformerParameter(Item param, GlobalParameterSet @params) {
            NodeName name = NameOfNode.makeName((NodeInfo)param);
            AtomicSequence value = param.atomize();
            @params.put(name.getStructuredQName(), value);
        }
    }
}
