// Plain stand-in for the core engine's QueryModule (static context of one XQuery module): only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;

namespace Saxon.Hej.query
{
    /// <summary>
    /// The static context of one module of a query: its settings come from the StaticQueryContext, and it
    /// keeps the module's global variables and declared functions. Prolog declarations are set by the
    /// query parser, which belongs to the full engine.
    /// </summary>
    public class QueryModule : StaticContext
    {
        private readonly Configuration config;
        private readonly StaticQueryContext userQueryContext;
        private readonly QueryModule topModule;
        private readonly PackageData packageData;
        private readonly XQueryFunctionLibrary globalFunctionLibrary;
        private readonly FunctionLibraryList functionLibraryList = new FunctionLibraryList();
        private readonly Dictionary<StructuredQName, GlobalVariable> variables = new Dictionary<StructuredQName, GlobalVariable>();
        private readonly List<GlobalVariable> importedVariables = new List<GlobalVariable>();
        private Executable executable;
        private string moduleNamespace;
        private bool isMainModule = true;
        private int revalidationMode;

        public QueryModule(StaticQueryContext sqc)
        {
            config = sqc.getConfiguration();
            userQueryContext = sqc;
            topModule = this;
            packageData = new PackageData(config);
            globalFunctionLibrary = new XQueryFunctionLibrary(config);
            functionLibraryList.addFunctionLibrary(globalFunctionLibrary);
            revalidationMode = sqc.getRevalidationMode();
        }

        public QueryModule getTopLevelModule()
        {
            return topModule;
        }

        public Executable getExecutable()
        {
            return executable;
        }

        public void setExecutable(Executable executable)
        {
            this.executable = executable;
        }

        public void setIsMainModule(bool main)
        {
            isMainModule = main;
        }

        public string getModuleNamespace()
        {
            return moduleNamespace;
        }

        public XQueryFunctionLibrary getGlobalFunctionLibrary()
        {
            return globalFunctionLibrary;
        }

        /// <summary>Declare a global variable of the module; a second declaration of the same name is an error.</summary>
        public void declareVariable(GlobalVariable variable)
        {
            StructuredQName name = variable.getVariableQName();
            if (variables.ContainsKey(name))
            {
                throw new XPathException("Duplicate declaration of global variable " + name.getDisplayName(), "XQST0049");
            }
            variables[name] = variable;
        }

        public IEnumerator<GlobalVariable> getModuleVariables()
        {
            return variables.Values.GetEnumerator();
        }

        /// <summary>The global variables of the modules this module imports.</summary>
        public IEnumerable<GlobalVariable> getImportedGlobalVariables()
        {
            return importedVariables;
        }

        /// <summary>
        /// Bind the function calls that the parser left unresolved. The parser that records them belongs to
        /// the full engine, so none are recorded here.
        /// </summary>
        public void bindUnboundFunctionCalls()
        {
        }

        /// <summary>Bind the variable references that the parser left unresolved (none are recorded here; see above).</summary>
        public void bindUnboundVariables()
        {
        }

        public CodeInjector getCodeInjector()
        {
            return userQueryContext.getCodeInjector();
        }

        public bool isUpdating()
        {
            return userQueryContext.isUpdating();
        }

        public int getConstructionMode()
        {
            return userQueryContext.getConstructionMode();
        }

        public bool isInheritNamespaces()
        {
            return userQueryContext.isInheritNamespaces();
        }

        public bool isPreserveNamespaces()
        {
            return userQueryContext.isPreserveNamespaces();
        }

        public int getRevalidationMode()
        {
            return revalidationMode;
        }

        public void setRevalidationMode(int mode)
        {
            revalidationMode = mode;
        }

        public Configuration getConfiguration()
        {
            return config;
        }

        public PackageData getPackageData()
        {
            return packageData;
        }

        /// <summary>The parts of this static context that compiled expressions keep.</summary>
        public RetainedStaticContext makeRetainedStaticContext()
        {
            RetainedStaticContext rsc = new RetainedStaticContext(config);
            rsc.setPackageData(packageData);
            rsc.setStaticBaseUriString(userQueryContext.getBaseURI());
            rsc.setDefaultCollationName(getDefaultCollationName());
            rsc.setDefaultElementNamespace(getDefaultElementNamespace());
            rsc.setNamespaces(getNamespaceResolver());
            return rsc;
        }

        public Location getContainingLocation()
        {
            throw new NotSupportedException("location of a query module: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>The namespaces predeclared in every query (prolog declarations are the parser's, which is not here).</summary>
        public NamespaceResolver getNamespaceResolver()
        {
            return NamespaceMap.emptyMap()
                .put("xml", NamespaceConstant.XML)
                .put("xs", NamespaceConstant.SCHEMA)
                .put("xsi", NamespaceConstant.SCHEMA_INSTANCE)
                .put("fn", NamespaceConstant.FN)
                .put("local", NamespaceConstant.LOCAL)
                .put("math", NamespaceConstant.MATH)
                .put("map", NamespaceConstant.MAP)
                .put("array", NamespaceConstant.ARRAY);
        }

        public string getDefaultElementNamespace()
        {
            return userQueryContext.getDefaultElementNamespace();
        }

        public string getDefaultFunctionNamespace()
        {
            return NamespaceConstant.FN;
        }

        public string getDefaultCollationName()
        {
            return NamespaceConstant.CODEPOINT_COLLATION_URI;
        }

        public int getXPathVersion()
        {
            return 31;
        }

        public bool isInBackwardsCompatibleMode()
        {
            return false;
        }

        public KeyManager getKeyManager()
        {
            return packageData.getKeyManager();
        }

        public FunctionLibrary getFunctionLibrary()
        {
            return functionLibraryList;
        }

        public UnprefixedElementMatchingPolicy getUnprefixedElementMatchingPolicy()
        {
            return UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE;
        }

        public Expression bindVariable(StructuredQName qName)
        {
            throw new NotSupportedException("variable binding in a query: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Report a warning to the configuration's logger.</summary>
        public void issueWarning(string message, Location locator)
        {
            config.getLogger().warning(message);
        }

        public XPathContext makeEarlyEvaluationContext()
        {
            throw new NotSupportedException("early evaluation context: needs the full engine, which this stand-in does not contain");
        }
    }
}
