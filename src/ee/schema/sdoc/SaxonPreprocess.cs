/*
 * Reads a saxon:preprocess element and compiles its action attribute, and an optional reverse
 * attribute, into Assertion objects that callers obtain through getAction and getReverseAction.
 * Both expressions share one static context in which $value is declared. That context's default
 * element namespace comes from xpathDefaultNamespace or from the schema-wide setting. A compile
 * error is reported and replaced by a constant expression, so the remaining checks can still run.
 */
using Saxon.Ejava.lang;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej.expr;
using Saxon.Hej.expr.flwor;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using System;

namespace Saxon.Eej.ee.schema.sdoc {
    /**
     * Element saxon:preprocess within a schema, mapped to a named template during schema construction
     */

    public class SaxonPreprocess : AnnotationParent
    {
        /// <summary>
        /// Null until prepareAttributes runs; reverseAction also stays null when there is no
        /// reverse attribute.
        /// </summary>
        private Assertion action = null;
        private Assertion reverseAction = null;

        public SaxonPreprocess()
        {

        }

        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] permitted = { "action", "id", "reverse", "xpathDefaultNamespace" };
            allowAttributes(atts, permitted);

            // Special tokens become real URIs: ##defaultNamespace becomes the namespace bound to
            // the empty prefix here, the target-namespace token becomes the schema's target
            // namespace, and the local token becomes the empty string.
            String defaultNamespace = atts.getValue("", "xpathDefaultNamespace");
            if (defaultNamespace == null)
            {
                defaultNamespace = getXSDSchema().getXPathDefaultNamespace();
            }
            if (defaultNamespace.Equals("##defaultNamespace"))
            {
                defaultNamespace = getURIForPrefix("", true);
            }
            else if (defaultNamespace.Equals(NAMESPACE_TARGET))
            {
                defaultNamespace = getXSDSchema().getTargetNamespace();
            }
            else if (defaultNamespace.Equals(NAMESPACE_LOCAL))
            {
                defaultNamespace = "";
            }

            String action = atts.getValue("", "action");
            if (action == null)
            {
                missingAttribute("action");

                // dummy placeholder to allow other validation checks to proceed
                action = ".";
            }

            var assertEnv = new XPathStaticContext(this);
            assertEnv.setDefaultElementNamespace(defaultNamespace);
            assertEnv.setNamespaceResolver(makeNamespaceContext());
            assertEnv.setBaseURI(getBaseURI());
            // Declared with no namespace, so both expressions refer to the incoming value as
            // $value.
            XPathVariable valueVar = assertEnv.declareVariable("", "value");

            XPathExpression exp;
            var evaluator = new XPathEvaluator(getSchema().getConfiguration());
            try
            {
                evaluator.setStaticContext(assertEnv);
                exp = evaluator.createExpression(action);
            }
            catch (XPathException e)
            {
                error(e.Message);
                // dummy code to allow reporting of other errors without crashing
                try {
                    // The substitute is a plain string literal, which compiles, so an Assertion
                    // can still be built and later checks can proceed.
                    exp = evaluator.createExpression("'*error*'");
                } catch (XPathException err) {
                    throw new AssertionError(err.Message); // can't happen
                }
            }
            // The local variable action shadows the field, so this. is required here. The last
            // argument is the expression's source text.
            this.action = new Assertion(
                getSchema().getConfiguration(), exp, valueVar,
                null, action);
            this.action.setStaticContext(assertEnv);

            // The local variable is reused for the reverse text, so the reverse Assertion records
            // that text and shares the same evaluator, context and $value variable.
            action = atts.getValue("", "reverse");
            if (action != null)
            {
                try
                {
                    exp = evaluator.createExpression(action);
                }
                catch (XPathException e)
                {
                    error(e.Message);
                    // dummy code to allow reporting of other errors without crashing
                    try {
                        exp = evaluator.createExpression("'*error*'"); 
                    } catch (XPathException err) {
                        throw new AssertionError(err.Message); // can't happen
                    }
                }
                this.reverseAction = new Assertion(
                    getSchema().getConfiguration(), exp, valueVar,
                    null, action);
                this.reverseAction.setStaticContext(assertEnv);
            }

            processId();
        }

        public Assertion getAction() {
            return action;
        }

        public Assertion getReverseAction() {
            return reverseAction;
        }
    }
}
