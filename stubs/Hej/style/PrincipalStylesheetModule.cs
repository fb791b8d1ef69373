// Plain stand-in for the core engine's PrincipalStylesheetModule: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.trans;

namespace Saxon.Hej.style
{
    /// <summary>
    /// The principal module of a stylesheet package: it keeps the top-level declarations and indexes the
    /// global variables and functions that the package declares.
    /// </summary>
    public class PrincipalStylesheetModule
    {
        private readonly XSLPackage sourceElement;
        private StylesheetPackage stylesheetPackage;
        private readonly Dictionary<StructuredQName, GlobalVariable> globalVariables = new Dictionary<StructuredQName, GlobalVariable>();
        private readonly Dictionary<SymbolicName, XQueryFunction> queryFunctions = new Dictionary<SymbolicName, XQueryFunction>();

        /// <summary>The top-level declarations, in order of declaration.</summary>
        protected readonly List<ComponentDeclaration> topLevel = new List<ComponentDeclaration>();

        public PrincipalStylesheetModule(XSLPackage sourceElement)
        {
            this.sourceElement = sourceElement;
        }

        public Configuration getConfiguration()
        {
            return sourceElement.getConfiguration();
        }

        public StylesheetPackage getStylesheetPackage()
        {
            return stylesheetPackage;
        }

        public RuleManager getRuleManager()
        {
            return stylesheetPackage.getRuleManager();
        }

        /// <summary>Load the schemas that the package imports (none unless the edition is schema-aware).</summary>
        protected internal virtual void importSchemata()
        {
        }

        /// <summary>Check that an attribute set is streamable when it is declared so.</summary>
        protected internal virtual void checkStreamability(AttributeSet aSet)
        {
        }

        public virtual void addGlobalVariable(GlobalVariable variable)
        {
            globalVariables[variable.getVariableQName()] = variable;
        }

        public void addGlobalVariable(GlobalVariable variable, Visibility visibility)
        {
            addGlobalVariable(variable);
        }

        /// <summary>The global variable with this name, or null.</summary>
        public GlobalVariable getGlobalVariableBinding(StructuredQName qName)
        {
            globalVariables.TryGetValue(qName, out GlobalVariable v);
            return v;
        }

        /// <summary>A global variable already declared with the same initializer, or null.</summary>
        public virtual GlobalVariable getEquivalentVariable(Expression select)
        {
            return null;
        }

        /// <summary>Make an XQuery function visible to the stylesheet.</summary>
        public void declareXQueryFunction(XQueryFunction function)
        {
            SymbolicName.F name = new SymbolicName.F(function.getFunctionName(), function.getNumberOfArguments());
            if (queryFunctions.ContainsKey(name))
            {
                throw new XPathException("Duplicate declaration of " + function.getFunctionName().getDisplayName(), "XQST0034");
            }
            queryFunctions[name] = function;
        }

        /// <summary>Report a static error.</summary>
        public void compileError(XPathException error)
        {
            error.setIsStaticError(true);
            throw error;
        }
    }
}
