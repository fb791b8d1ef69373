/*
 * Runs a compiled XQuery, passed in as a wrapped external object, and returns its result. A fresh
 * dynamic context is built for each call. The context item comes from the second argument when
 * there is one, and otherwise from the caller's context. Parameters come from nodes in the
 * optional third argument. The result is a lazy sequence over the query's iterator.
 */
using System;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.query;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.extfn
{
    public class QueryFn : SystemFunction
    {
        /**
         * Call the function
         *
         * @param context   the XPath evaluation context
         * @param arguments the arguments to the function
         * @return the result of the function call
         */

        public override Sequence call(XPathContext context, Sequence[] arguments) {
            AnyExternalObject queryObject = (AnyExternalObject) arguments[0].head();
            if (queryObject == null) {
                // An empty first argument ends the call here, before any dynamic context is built.
                return null;
            }
            XQueryExpression query = (XQueryExpression) queryObject.getWrappedObject();
            DynamicQueryContext dynamicEnv = new DynamicQueryContext(context.getConfiguration());
            if (arguments.Length >= 2) {
                Item contextItem = arguments[1].head();
                // When a second argument is supplied but is empty, no context item is set, and the
                // caller's context item is not used in its place.
                if (contextItem != null) {
                    dynamicEnv.setContextItem(contextItem);
                }
            } else {
                if (context.getContextItem() != null) {
                    dynamicEnv.setContextItem(context.getContextItem());
                }
            }
            if (arguments.Length == 3) {
                SequenceIterator paramSeq = arguments[2].iterate();

                Item param;
                while ((param = paramSeq.next()) != null) {
                    if (param is NodeInfo) {
                        switch (((NodeInfo)param).getNodeKind()) {
                            case Saxon.Hej.type.Type.DOCUMENT:
                            {
                                // For a document node, each child element becomes one parameter:
                                // its name is the element name and its value is the element's
                                // atomized content. Children that are not elements are skipped.
                                foreach (NodeInfo child in ((NodeInfo)param)
                                    .children(NodeKindTest.ELEMENT)) {
                                    AtomicSequence value = child.atomize();
                                    dynamicEnv.setParameter(NameOfNode.makeName(child).getStructuredQName(), value);
                                }
                                break;
                            }
                            case Saxon.Hej.type.Type.ELEMENT:
                            case Saxon.Hej.type.Type.ATTRIBUTE:
                            {
                                // An element or attribute is passed as one parameter, named after
                                // the node, with its atomized value.
                                AtomicSequence value = param.atomize();
                                dynamicEnv.setParameter(
                                    NameOfNode.makeName((NodeInfo)param).getStructuredQName(),
                                    value);
                                break;
                            }
                            default:
                                throw new XPathException(
                                    "Parameters passed to saxon:query() must be element, attribute, or document nodes");
                        }
                    } else {
                        // Atomic values and function items are rejected; only nodes can carry
                        // parameter names.
                        throw new XPathException("Parameters passed to saxon:query() must be nodes");
                    }
                }
            }
            // The query runs lazily, as the caller consumes the returned sequence.
            return SequenceTool.toLazySequence(query.iterator(dynamicEnv));
        }
    }
}
