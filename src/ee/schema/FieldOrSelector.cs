using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;


namespace Saxon.Eej.ee.schema {
    /// 
    /// A FieldOrSelector for an identity constraint. This takes the form of an XPath expression optionally
    /// prefixed by prefix="uri" definitions. Instances of this class appear 
    /// (1) in the schema model, and
    /// (2) on a SchemaElement to indicate that to satisfy identity constraints, the element must be an
    /// identity constraint target.
    /// 
    public abstract class FieldOrSelector : SchemaStructure {
        /// <summary>
        /// Holds the expression text as written; compiled forms are kept separately and set by the
        /// caller.
        /// </summary>
        private string xpath;
        /// 
        /// Field components are compiled when they are used in the compilation of an identity constraint
        /// 
        protected internal Expression selectExpression;
        /// 
        /// Selector components are compiled when they are used in the compilation of an identity constraint
        /// 
        private Pattern selection;

        private NamespaceResolver namespaceContext;
        /// <summary>
        /// Applies to unprefixed element and type names in the XPath, alongside the prefix bindings
        /// in namespaceContext.
        /// </summary>
        private string xpathDefaultNamespace;
        /// 
        /// Get the XPath text of the field or selector
        /// 
        /// The XPath expression text
        public string getXPath() {
            return xpath;
        }

        /// 
        /// Get a compiled pattern corresponding to the selector, that is, a pattern that
        /// can be matched against the context node (which is effectively the current element),
        /// to test whether it belongs to the selected set. This will return null for
        /// a FieldOrSelector that is a Field  not a Selector.
        /// 
        /// a pattern used to test whether a candidate node is in the set
        /// selected by the selector XPath
        public Pattern getSelection() {
            return selection;
        }

        /// 
        /// Get a compiled expression corresponding to the field, that is, an expression that
        /// can be evaluated with the current element (or current attribute) as the context node.
        /// The expression yields a single value, not a sequence. This will return null for
        /// a FieldOrSelector that is a Selector and not a Field.
        /// 
        /// the expression used to select a field value within an identity constraint
        public Expression getSelectExpression() {
            return selectExpression;
        }

        /// 
        /// Set the XPath text of the field or selector
        /// 
        /// The XPath expression text
        public void setXPath(string xpath) {
            this.xpath = xpath;
        }
        /// 
        /// Set a compiled pattern corresponding to the selector
        /// 
        /// a Pattern that can be evaluated against a candidate node
        public void setSelection(Pattern selection) {
            this.selection = selection;
        }
        /// 
        /// Set a compiled expression corresponding to the field
        /// 
        /// an Expression that can be evaluated with the current node as the context node, and that
        /// returns a single value (not a sequence)
        public void setSelectExpression(Expression selectExpression) {
            this.selectExpression = selectExpression;
        }
        /// 
        /// Set the namespace context for interpreting namespaces in the pattern
        /// 
        /// a namespace resolver defining the prefix-to-namespace bindings.
        public void setNamespaceContext(NamespaceResolver resolver) {
            namespaceContext = resolver;
        }
        /// 
        /// Ge thet namespace context for interpreting namespaces in the pattern
        /// 
        /// the NamespaceResolver defining the prefix-to-namespace bindings.
        public NamespaceResolver getNamespaceContext() {
            return namespaceContext;
        }

        /// 
        /// Set the default namespace for elements and types
        /// 
        /// the namespace URI of the default namespace
        public void setXPathDefaultNamespace(string uri) {
            xpathDefaultNamespace = uri;
        }

        /// 
        /// Get the default namespace for elements and types
        /// 
        /// the namespace URI of the default namespace
        public string getXPathDefaultNamespace() {
            return xpathDefaultNamespace;
        }

    }
}
