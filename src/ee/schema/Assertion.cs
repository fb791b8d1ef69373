/*
 * Holds an XPath condition from an assertion on a complex type or an assert facet on a simple
 * type, and evaluates it during validation. testSimple evaluates the condition against an atomic
 * value and returns a boolean. testComplex evaluates it with a node as the context item and
 * returns the nodes that failed. Both build a dynamic context, bind declared parameters and the
 * value variable, then call setDocumentsAndCollections so the condition cannot read documents or
 * collections. Evaluation errors are reported as warnings and count as failure. The component can
 * also be written through a serializer or exposed as a function item keyed by property name.
 */
using Saxon.Eej.config;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.validate;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using System;
using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Hej.expr.parser;

namespace Saxon.Eej.ee.schema {
    /**
     * This is an assertion on a complex type or an assert facet on a simple type
     */

    public class Assertion : SchemaStructure, SchemaComponent, SerializableSchemaComponent {

        /// <summary>
        /// FREE_RANGING is the default, and serialize omits the sweep attribute while the field
        /// still holds it.
        /// </summary>
        private Sweep sweep = Sweep.FREE_RANGING;
        private XPathExpression condition;
        private XPathVariable valueVariable;
        /// <summary>
        /// Parameters declared for this assertion; ValidationParams.setValidationParams binds
        /// values for them, taken from the current validation parameters, into each new dynamic
        /// context.
        /// </summary>
        private IDictionary<StructuredQName, XPathVariable> declaredParams;
        private String conditionText;
        private String message;
        private XPathStaticContext staticContext;
        /// <summary>
        /// When true, testComplex treats every item the condition returns as a failing node instead
        /// of taking the condition's effective boolean value.
        /// </summary>
        private Boolean returnsFailingNodes;

        public Assertion() {
        }

        public Assertion(EnterpriseConfiguration config, XPathExpression condition, XPathVariable valueVariable,
        IDictionary<StructuredQName, XPathVariable> _params, String text) {
            setConfiguration(config);
            this.condition = condition;
            this.valueVariable = valueVariable;
            this.declaredParams = _params;
            this.conditionText = text;
        }

        public XPathExpression getCondition() {
            return condition;
        }

        public XPathVariable getValueVariable() {
            return valueVariable;
        }

        public String getConditionText() {
            return conditionText;
        }

        public void setMessage(String message) {
            this.message = message;
        }

        public String getMessage() {
            return message;
        }

        public void setSweep(Sweep sweep) {
            this.sweep = sweep;
        }

        public Sweep getSweep() {
            return sweep;
        }

        public void setReturnsFailingNodes(Boolean failingNodes)  {
            returnsFailingNodes = failingNodes;
        }

        public void setStaticContext(XPathStaticContext staticContext) {
            this.staticContext = staticContext;
        }

        public XPathStaticContext getStaticContext() {
            return staticContext;
        }

        /// <summary>
        /// Test an atomic value in the validation context
        /// </summary>
        /// <param name="value">the atomic value to be tested, or null to indicate an empty sequence</param>
        /// <param name="rules">Supplemental information for special cases</param>
        /// <returns>true if the value conforms to the assertions</returns>

        public bool testSimple(AtomicSequence value, ConversionRules rules) {
            Configuration config;
            Controller controller;
            XPathDynamicContext context;
            // Only a ValidationContext supplies a controller and validation parameters. Otherwise
            // the expression creates its own context and the configuration comes from
            // staticContext, so setStaticContext must have been called first.
            if (rules is ValidationContext) {
                try {
                    controller = ((ValidationContext)rules).getController();
                    config = controller.getConfiguration();
                    ValidationParams _params = ((ValidationContext)rules).getValidationParams();
                    // The context item is null because an assertion on a simple type has no
                    // context node.
                    context = condition.createDynamicContext(controller, null);
                    ValidationParams.setValidationParams(
                            declaredParams, _params, context);
                } catch (XPathException err) {
                    // Failures while setting up the context are rethrown instead of being treated
                    // as a failed assertion.
                    throw new IllegalStateException(err.Message);
                }
            } else {
                context = condition.createDynamicContext();
                controller = context.getXPathContextObject().getController();
                config = staticContext.getConfiguration();
            }
            // Runs after the context exists and before evaluation, so doc() and collection() are
            // already restricted when the condition runs.
            setDocumentsAndCollections(config, context);
            try {
                if (getValueVariable() != null) {
                    // A null value is bound as the empty sequence, so the condition sees () for an
                    // absent value.
                    context.setVariable(getValueVariable(), value != null ? (Sequence)value : EmptySequence.getInstance());
                }
                // The result is the effective boolean value of the whole sequence the condition
                // returns; for example, an empty result gives false.
                return ExpressionTool.effectiveBooleanValue(condition.iterate(context));
            } catch (UncheckedXPathException err) {
                // Dynamic errors do not propagate: each is reported as a warning and the value is
                // treated as not conforming.
                context.getErrorReporter().report(
                        new XmlProcessingException(err.getXPathException()).asWarning());
                return false;
            } catch (XPathException err) {
                context.getErrorReporter().report(
                        new XmlProcessingException(err).asWarning());
                return false;
            }
        }

        /**
         * Test a value in the validation context
         *
         * @param contextItem the context node
         * @param value       value to be tested, or null to indicate an empty sequence
         * @param rules       Supplemental information for special cases
         * @return true if the value conforms to the assertions
         */

        public IList<NodeInfo> testComplex(NodeInfo contextItem, AtomicSequence value, ValidationContext rules) {

            Configuration config;
            Controller controller;
            ValidationParams _params;
            XPathDynamicContext context;

            try {
                controller = rules.getController();
                config = controller.getConfiguration();
                _params = rules.getValidationParams();
                // contextItem becomes the XPath context item, so relative paths in the condition
                // start from the node being validated.
                context = condition.createDynamicContext(controller, contextItem);
                ValidationParams.setValidationParams(declaredParams, _params, context);
                if (getValueVariable() != null) {
                    context.setVariable(getValueVariable(), value != null ? (Sequence)value : EmptySequence.getInstance());
                }
            } catch (XPathException err) {
                throw new IllegalStateException(err.Message);
            }

            setDocumentsAndCollections(config, context);
            // An empty list means the assertion held; otherwise the list holds the failing nodes.
            IList<NodeInfo> result = new List<NodeInfo>();

            try {
                if (returnsFailingNodes) {

                    // Each returned item is cast to NodeInfo and added; if the condition returns
                    // nothing, the list stays empty and the assertion holds.
                    SequenceTool.supply(condition.iterate(context), item => result.Add((NodeInfo)item));
                    return result;
                }
                // In boolean mode, a false result records contextItem alone as the failing node.
                if (!condition.effectiveBooleanValue(context)) {
                    result.Add(contextItem);
                }
            } catch (UncheckedXPathException err) {
                XPathException xe = err.getXPathException();
                context.getErrorReporter().report(
                        new XmlProcessingException(xe).asWarning());
                // An error marks the context node as failing. In failing-nodes mode, any nodes
                // added before the error also stay in the list.
                result.Add(contextItem);
            } catch (XPathException err) {
                context.getErrorReporter().report(
                        new XmlProcessingException(err).asWarning());
                result.Add(contextItem);
            }

            return result;

        }

        /// <summary>
        /// Static so that any dynamic context can be restricted the same way before an assertion
        /// runs in it.
        /// </summary>
        static public void setDocumentsAndCollections(Configuration config, XPathDynamicContext context) {
            // Deliberately ignore collection() calls as the collections may not be available;
            // Also ignore doc-related options, which for similar reasons are likely to do more harm than good
            context.setResourceResolver(new ResourceResolverDelegate((request) => {
                // The exception is unchecked, so when doc() is called it reaches the
                // UncheckedXPathException handlers in testSimple and testComplex and becomes a
                // reported warning and a failed assertion.
                throw new UncheckedXPathException(new XPathException("Use of doc() function within an assertion is not allowed", "FODC0002"));
            }
            ));
            // The default collection points at the empty-collection URI, so collection() with no
            // argument resolves through the finder below to an empty collection, while any other
            // URI raises an error.
            context.getXPathContextObject().getController().setDefaultCollection(CollectionFn.EMPTY_COLLECTION_URI);
            context.setCollectionFinder((context1, collectionURI) => {
                if (collectionURI.Equals(CollectionFn.EMPTY_COLLECTION_URI)) {
                    return CollectionFn.EMPTY_COLLECTION;
                } else {
                    throw new XPathException("No collections are available when processing assertions");
                }
            });

        }

        public override int GetHashCode() {
            // Hashing and equality use only the compiled internal expression, so the message,
            // sweep and condition text do not affect them.
            return condition.getInternalExpression().GetHashCode();
        }

        public override bool Equals(Object other) {
            return other is Assertion && condition.getInternalExpression().isEqual(((Assertion)other).condition.getInternalExpression());
        }

        /// <summary>
        /// Needs staticContext to be set, because the namespace context, default element namespace
        /// and base URI are all read from it.
        /// </summary>
        public void serialize(SchemaModelSerializer serializer) {
            serializer.startElement("assertion");
            serializer.emitNamespaceContext(staticContext.getNamespaceResolver());
            serializer.emitAttribute("test", getConditionText());
            serializer.emitAttribute("defaultNamespace", staticContext.getDefaultElementNamespace());
            serializer.emitAttribute("xml:base", staticContext.getStaticBaseURI());
            if (sweep != Sweep.FREE_RANGING) {
                serializer.emitAttribute("sweep", sweep.ToString());
            }
            serializer.endElement();
        }

        /// <summary>
        /// The returned one-argument function answers "class", "implementation" and "test"; any
        /// other property name gives the empty sequence.
        /// </summary>
        public override Function getComponentAsFunction() {
            Assertion thisAssertion = this;
            CallableFunction fn = new CallableFunction(1, new CallableDelegate(
        (context, arguments) => {
            switch (arguments[0].head().getStringValue()) {
                case "class":
                    return StringValue.bmp("Assertion");
                case "implementation":
                    return new ObjectValue<Assertion>(thisAssertion);
                case "test":
                    // The "test" property is rebuilt from the source text together with the
                    // namespace resolver and base URI, not from the compiled expression.
                    return SchemaStructure.makeXPathExpressionPropertyRecord(conditionText, staticContext.getNamespaceResolver(), staticContext.getStaticBaseURI());
                default:
                    return EmptySequence.getInstance();
            }

        }), SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
            return fn;
        }
    }

}
