// Plain stand-in for the core engine's IndependentContext (a self-contained XPath static context): only the members that src/ uses.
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
using Saxon.Hej.type;

namespace Saxon.Hej.sxpath
{
    /// <summary>
    /// A static context for XPath expressions that is set up by its user: base URI, namespaces, default
    /// element namespace, declared variables, function library and language level.
    /// </summary>
    public class IndependentContext : XPathStaticContext
    {
        private readonly Configuration config;
        private readonly PackageData packageData;
        private string baseURI;
        private string defaultElementNamespace = "";
        private NamespaceResolver namespaceResolver;
        private readonly Dictionary<string, string> declaredNamespaces = new Dictionary<string, string>();
        private readonly Dictionary<StructuredQName, XPathVariable> variables = new Dictionary<StructuredQName, XPathVariable>();
        private readonly List<XPathVariable> variableList = new List<XPathVariable>();
        private FunctionLibrary functionLibrary;
        private DecimalFormatManager decimalFormatManager;
        private Executable executable;
        private Location containingLocation;
        private ItemType requiredContextItemType = AnyItemType.getInstance();
        private Action<string, Location> warningHandler;
        private int xpathLanguageLevel = 31;
        private bool backwardsCompatible;
        private bool allowUndeclaredVariables;
        private bool contextItemParentless;

        public IndependentContext(Configuration config)
        {
            this.config = config;
            packageData = new PackageData(config);
        }

        public Configuration getConfiguration()
        {
            return config;
        }

        public PackageData getPackageData()
        {
            return packageData;
        }

        public void setBaseURI(string baseURI)
        {
            this.baseURI = baseURI;
        }

        public string getStaticBaseURI()
        {
            return baseURI;
        }

        public void setDefaultElementNamespace(string uri)
        {
            defaultElementNamespace = uri ?? "";
        }

        public string getDefaultElementNamespace()
        {
            return defaultElementNamespace;
        }

        public string getDefaultFunctionNamespace()
        {
            return NamespaceConstant.FN;
        }

        public string getDefaultCollationName()
        {
            return NamespaceConstant.CODEPOINT_COLLATION_URI;
        }

        /// <summary>Bind a namespace prefix for use in expressions.</summary>
        public void declareNamespace(string prefix, string uri)
        {
            declaredNamespaces[prefix ?? ""] = uri ?? "";
            namespaceResolver = null;
        }

        public void setNamespaceResolver(NamespaceResolver resolver)
        {
            namespaceResolver = resolver;
        }

        /// <summary>Use the in-scope namespaces of a node as the namespace context.</summary>
        public void setNamespaces(NodeInfo node)
        {
            namespaceResolver = node.getAllNamespaces();
        }

        public virtual NamespaceResolver getNamespaceResolver()
        {
            if (namespaceResolver == null)
            {
                NamespaceMap map = NamespaceMap.emptyMap();
                foreach (KeyValuePair<string, string> e in declaredNamespaces)
                {
                    map = map.put(e.Key, e.Value);
                }
                namespaceResolver = map;
            }
            return namespaceResolver;
        }

        /// <summary>Declare a variable in no namespace or in the given namespace.</summary>
        public XPathVariable declareVariable(string namespaceURI, string localName)
        {
            return declareVariable(new StructuredQName("", namespaceURI, localName));
        }

        /// <summary>Declare a variable; declaring a name again returns the existing variable.</summary>
        public XPathVariable declareVariable(StructuredQName qName)
        {
            if (variables.TryGetValue(qName, out XPathVariable var))
            {
                return var;
            }
            var = XPathVariable.make(qName);
            var.setSlotNumber(variableList.Count);
            variables[qName] = var;
            variableList.Add(var);
            return var;
        }

        /// <summary>The slot manager for the declared variables.</summary>
        public SlotManager getStackFrameMap()
        {
            SlotManager map = config.makeSlotManager();
            foreach (XPathVariable v in variableList)
            {
                map.allocateSlotNumber(v.getVariableQName());
            }
            return map;
        }

        public void setAllowUndeclaredVariables(bool allow)
        {
            allowUndeclaredVariables = allow;
        }

        public void setBackwardsCompatibilityMode(bool backwardsCompatible)
        {
            this.backwardsCompatible = backwardsCompatible;
        }

        public bool isInBackwardsCompatibleMode()
        {
            return backwardsCompatible;
        }

        public void setXPathLanguageLevel(int level)
        {
            xpathLanguageLevel = level;
        }

        public int getXPathVersion()
        {
            return xpathLanguageLevel;
        }

        public void setFunctionLibrary(FunctionLibrary lib)
        {
            functionLibrary = lib;
        }

        public FunctionLibrary getFunctionLibrary()
        {
            return functionLibrary;
        }

        public void setDecimalFormatManager(DecimalFormatManager manager)
        {
            decimalFormatManager = manager;
        }

        public void setExecutable(Executable exec)
        {
            executable = exec;
        }

        public virtual Executable getExecutable()
        {
            return executable;
        }

        public void setSchemaAware(bool schemaAware)
        {
            packageData.setSchemaAware(schemaAware);
        }

        public void setWarningHandler(Action<string, Location> handler)
        {
            warningHandler = handler;
        }

        public void setContainingLocation(Location location)
        {
            containingLocation = location;
        }

        public Location getContainingLocation()
        {
            return containingLocation;
        }

        public void setRequiredContextItemType(ItemType type)
        {
            // The type is only stored in this stub, and no member shown here reads it back, unlike
            // Saxon, where the required context item type is used when expressions are compiled.
            requiredContextItemType = type;
        }

        /// <summary>Say that the context item will be a node without a parent.</summary>
        public void setContextItemParentless(bool parentless)
        {
            contextItemParentless = parentless;
        }

        public KeyManager getKeyManager()
        {
            return packageData.getKeyManager();
        }

        public UnprefixedElementMatchingPolicy getUnprefixedElementMatchingPolicy()
        {
            return UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE;
        }

        /// <summary>The parts of this static context that compiled expressions keep.</summary>
        public RetainedStaticContext makeRetainedStaticContext()
        {
            RetainedStaticContext rsc = new RetainedStaticContext(config);
            rsc.setPackageData(packageData);
            rsc.setStaticBaseUriString(baseURI);
            rsc.setDefaultCollationName(getDefaultCollationName());
            rsc.setDefaultElementNamespace(defaultElementNamespace);
            rsc.setDecimalFormatManager(decimalFormatManager);
            rsc.setBackwardsCompatibility(backwardsCompatible);
            rsc.setNamespaces(getNamespaceResolver());
            return rsc;
        }

        public Expression bindVariable(StructuredQName qName)
        {
            // Every call throws in this stub, unlike Saxon, where the name of a declared variable
            // gives a reference to that variable, and an unknown name is first declared when
            // undeclared variables are allowed. The flag set by setAllowUndeclaredVariables is
            // never read here.
            throw new NotSupportedException("binding a variable reference: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Report a warning: to the warning handler when one is set, else to the configuration's logger.</summary>
        public void issueWarning(string message, Location locator)
        {
            if (warningHandler != null)
            {
                warningHandler(message, locator);
            }
            else
            {
                config.getLogger().warning(message);
            }
        }

        public XPathContext makeEarlyEvaluationContext()
        {
            // Every call throws in this stub, unlike Saxon, which returns a context for evaluating
            // constant subexpressions while compiling.
            throw new NotSupportedException("early evaluation context: needs the full engine, which this stand-in does not contain");
        }
    }
}
