/*
 * Turns the xpath attribute of an xs:field or xs:selector element into a matching pattern and an
 * expression, and wraps them in an IdentityField or IdentitySelector component. prepareAttributes
 * first settles the default element namespace for the path. It then parses the path as full XPath
 * turned into a streaming pattern when the schema allows the id-xpath-syntax extension, and
 * otherwise with the restricted selection parser. Finally it builds the component with the
 * pattern, expression, namespace context and locator. The enclosing identity-constraint handler
 * collects the result through getIdentityField or getIdentitySelector.
 */
using System.Collections.Generic;

using Saxon.Eej.ee.stream;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.tree.linked;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;


namespace Saxon.Eej.ee.schema.sdoc
{
    /**
     * Handler for xs:field and xs:selector elements in schema document
     */

    public class XSDFieldOrSelector : AnnotationParent
    {

        /// <summary>
        /// Set only by prepareAttributes. Its runtime type (IdentityField when the local name is
        /// "field", IdentitySelector otherwise) decides which of the two getters returns it.
        /// </summary>
        private FieldOrSelector fieldOrSelector;

        /**
         * Create an XSDFieldOrSelector and initialise variables
         */

        internal XSDFieldOrSelector()
        {
        }

        protected internal override void prepareAttributes()
        {
            // Any local name other than "field" is handled as a selector.
            bool field = getLocalPart().Equals("field");
            AttributeMap atts = attributes();
            string[] permitted = { "id", "xpath", "xpathDefaultNamespace" };
            allowAttributes(atts, permitted);
            // An xpathDefaultNamespace on this element takes precedence over the schema-level
            // default; when neither is present the empty namespace is used.
            string defaultNamespace = atts.getValue("", "xpathDefaultNamespace");
            if (defaultNamespace == null)
            {
                defaultNamespace = getXSDSchema().getXPathDefaultNamespace();
            }
            if (defaultNamespace != null)
            {
                // Only the three keywords are translated; any other value is kept as a literal
                // namespace URI. For example, "##targetNamespace" in a schema whose
                // targetNamespace is "urn:a" gives "urn:a".
                switch (defaultNamespace)
                {
                    case "##defaultNamespace":
                        defaultNamespace = getURIForPrefix("", true);
                        break;
                    case "##targetNamespace":
                        defaultNamespace = getXSDSchema().getTargetNamespace();
                        break;
                    case "##local":
                        defaultNamespace = "";
                        break;
                }
            }
            else
            {
                defaultNamespace = "";
            }

            string xpath = atts.getValue("", "xpath");
            // A missing xpath is reported and "." is substituted, so parsing and component
            // construction still go ahead.
            if (xpath == null)
            {
                missingAttribute("xpath");
                xpath = ".";
            }
            SchemaElement.XPathStaticContext env = new SchemaElement.XPathStaticContext(this);
            // Unprefixed element names in the path resolve against this namespace.
            env.setDefaultElementNamespace(defaultNamespace);
            Pattern pattern;
            Expression fieldExpression;
            try
            {
                // Both branches need this general parse. In the selection-parser branch, its
                // result is replaced by that parser's optimized expression.
                fieldExpression = new XPathParser().parse(xpath, 0, 0, env);
                if (getXSDSchema().getAllowedExtensions().Contains("id-xpath-syntax"))
                {
                    IList<string> disallowed = new List<string>();
                    // Constructs that cannot be streamed are collected in disallowed, and the
                    // first one becomes the reported error.
                    pattern = StreamingPatternMaker.makeStreamingPattern(fieldExpression, getConfiguration(), disallowed);
                    if (disallowed.Count != 0)
                    {
                        throw new XPathException(disallowed[0]);
                    }
                }
                else
                {
                    SelectionParser sp = new SelectionParser();
                    // The field flag lets the parser tell a field path from a selector path.
                    pattern = sp.parseSelector(xpath, env, field);
                    fieldExpression = sp.getOptimizedExpression();
                }
                pattern.setLocation(env.getContainingLocation());
                pattern.setRetainedStaticContext(env.makeRetainedStaticContext());

            }
            catch (XPathException e)
            {
                // The error is reported without stopping. A pattern built on the error type and an
                // empty-sequence expression take the place of the parse results, so a component is
                // still built.
                error(e.Message);
                pattern = new NodeTestPattern(ErrorType.getInstance());
                fieldExpression = Literal.makeEmptySequence();
            }
            processId();

            if (field)
            {
                // saxon:order is read only for fields and defaults to ascending. It is trimmed, so
                // " descending " counts; any other value is reported and leaves ascending true.
                string order = Whitespace.trim(getAttributeValue("http://saxon.sf.net/", "order"));
                bool ascending = true;
                if (order != null)
                {
                    switch (order)
                    {
                        case "ascending":
                            ascending = true;
                            break;
                        case "descending":
                            ascending = false;
                            break;
                        default:
                            error("xs:field/@saxon:order must be 'ascending' or 'descending'");
                            break;
                    }
                }
                // The raw xpath text is kept in the component alongside its parsed forms.
                fieldOrSelector = new IdentityField(xpath);
                fieldOrSelector.setLocator(this);
                fieldOrSelector.setSelection(pattern);
                fieldOrSelector.setSelectExpression(fieldExpression);
                fieldOrSelector.setNamespaceContext(makeNamespaceContext());
                fieldOrSelector.setXPathDefaultNamespace(defaultNamespace);
                ((IdentityField) fieldOrSelector).setAscending(ascending);
            }
            else
            {
                fieldOrSelector = new IdentitySelector(xpath);
                fieldOrSelector.setLocator(this);
                fieldOrSelector.setSelection(pattern);
                fieldOrSelector.setSelectExpression(fieldExpression);
                fieldOrSelector.setNamespaceContext(makeNamespaceContext());
                fieldOrSelector.setXPathDefaultNamespace(defaultNamespace);
            }
        }

        /**
         * Return the IdentityField representing this schema component
         *
         * @return the FieldOrSelector that was constructed from this xs:field element if it exists, whether valid or not,
         *         or null otherwise
         */
        internal IdentityField getIdentityField()
        {
            // Returns null for a selector element, or before prepareAttributes has run.
            if (fieldOrSelector is IdentityField)
            {
                return (IdentityField) fieldOrSelector;
            }
            else
            {
                return null;
            }
        }

        /**
         * Return the IdentitySelector representing this schema component
         *
         * @return the FieldOrSelector that was constructed from this xs:selector element if it exists, whether valid or not,
         *         or null otherwise
         */
        internal IdentitySelector getIdentitySelector()
        {
            if (fieldOrSelector is IdentitySelector)
            {
                return (IdentitySelector) fieldOrSelector;
            }
            else
            {
                return null;
            }
        }

    }
}
