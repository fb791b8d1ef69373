// Plain stand-in for the core engine's Configuration: only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.regex;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize;
using Saxon.Hej.str;
using Saxon.Hej.style;
using Saxon.Hej.sxpath;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.z;
using HostLanguage = Saxon.Api.HostLanguage;
using Type = System.Type;

namespace Saxon.Hej
{
    /// <summary>
    /// Holds the settings (features), factories and shared resources used by every processing
    /// task. This stand-in is the base of the professional and enterprise configurations in
    /// src/config: it keeps properties and factories, and routes property access and the edition
    /// hooks through the virtual members those subclasses override. It has no licensed features
    /// and no schema support of its own.
    /// </summary>
    public class Configuration
    {
        /// <summary>Bit values of the licensable features, as tested by the subclasses.</summary>
        public static class LicenseFeature
        {
            public const int SCHEMA_VALIDATION = 1;
            public const int ENTERPRISE_XSLT = 2;
            public const int ENTERPRISE_XQUERY = 4;
            public const int PROFESSIONAL_EDITION = 8;
        }

        /// <summary>
        /// When true, some extension instructions need only the professional licence feature
        /// instead of the enterprise XSLT one; off, so the stricter check applies.
        /// </summary>
        public static bool avoidIntegrityChecks = false;

        /// <summary>The XQuery language version implemented (3.1), as passed to newExpressionParser.</summary>
        public const int XQUERY = 31;

        /// <summary>
        /// Lets the subclasses (which also import System) write Version.platform without the
        /// name clashing with System.Version.
        /// </summary>
        protected static class Version
        {
            public static Platform platform
            {
                get { return Saxon.Hej.Version.platform; }
            }
        }

        public const int XSD10 = 10;
        public const int XSD11 = 11;

        // Status values of a namespace in the schema cache (see EnterpriseConfiguration). The
        // numbers follow the literals that src/ tests: 1 and 2 may load a schema document
        // (XSIAttributeHandler), 2 has its components already (XSDImport), 3 is sealed.
        public const int PRE_EXAMINED = 0;
        public const int SCHEMA_NOT_REQUESTED = 1;
        public const int SCHEMA_IMPORTED = 2;
        public const int SEALED_NAMESPACE = 3;

        /// <summary>Codes of the features whose values are booleans.</summary>
        public static readonly IntHashSet booleanFeatures = makeBooleanFeatures();

        private static IntHashSet makeBooleanFeatures()
        {
            IntHashSet set = new IntHashSet();
            foreach (int code in new int[] {
                FeatureCode.ALLOW_EXTERNAL_FUNCTIONS, FeatureCode.ALLOW_MULTITHREADING,
                FeatureCode.ALLOW_UNRESOLVED_SCHEMA_COMPONENTS, FeatureCode.ASSERTIONS_CAN_SEE_COMMENTS,
                FeatureCode.DTD_VALIDATION, FeatureCode.DTD_VALIDATION_RECOVERABLE,
                FeatureCode.EXPATH_FILE_DELETE_TEMPORARY_FILES, FeatureCode.GENERATE_BYTE_CODE,
                FeatureCode.IMPLICIT_SCHEMA_IMPORTS, FeatureCode.MULTIPLE_SCHEMA_IMPORTS,
                FeatureCode.STREAMING_FALLBACK, FeatureCode.STRICT_STREAMABILITY,
                FeatureCode.DISABLE_XSL_EVALUATE, FeatureCode.SUPPRESS_EVALUATION_EXPIRY_WARNING,
                FeatureCode.TIMING, FeatureCode.TRACE_OPTIMIZER_DECISIONS,
                FeatureCode.USE_XSI_SCHEMA_LOCATION, FeatureCode.VALIDATION_WARNINGS,
                FeatureCode.VALIDATION_COMMENTS })
            {
                set.add(code);
            }
            return set;
        }

        private readonly Dictionary<int, bool> booleanProperties = new Dictionary<int, bool>();
        private readonly Dictionary<int, object> otherProperties = new Dictionary<int, object>();
        private readonly Dictionary<string, object> namedProperties = new Dictionary<string, object>();

        protected internal TypeHierarchy typeHierarchy;
        protected internal OptimizerOptions optimizerOptions;
        protected internal CompilerInfo defaultXsltCompilerInfo;
        protected internal int byteCodeThreshold;
        protected internal int xsdVersion = XSD11;
        protected internal Optimizer optimizer;
        protected internal StaticQueryContext defaultStaticQueryContext;
        protected internal IndependentContext staticContextForSystemFunctions;
        protected internal FunctionLibraryList builtInExtensionLibraryList;

        private readonly NamePool namePool = new NamePool();
        private Logger logger = new Saxon.Callbacks.StandardLogger();
        private SerializerFactory serializerFactory;
        private StaticQueryContextFactory staticQueryContextFactory = new StaticQueryContextFactory();
        private ParseOptions defaultParseOptions = new ParseOptions();
        private ConversionRules conversionRules;
        private JJ_ResourceResolver resourceResolver;
        private SerializationProperties defaultSerializationProperties;
        private Debugger debugger;
        private FunctionLibraryList integratedFunctionLibrary;
        private TreeStatistics treeStatistics;
        private bool lineNumbering;
        private readonly Dictionary<string, StringCollator> collations = new Dictionary<string, StringCollator>();

        public Configuration()
        {
            defaultXsltCompilerInfo = makeCompilerInfo();
            serializerFactory = new SerializerFactory(this);
        }

        // ---------------------------------------------------------------- creation

        /// <summary>
        /// Reads a configuration file. The reader comes from the most capable edition of
        /// configuration present in the program (so the editions' own readers are used); it
        /// decides from the file which edition of configuration to build.
        /// </summary>
        public static Configuration readConfiguration(Source source)
        {
            Configuration tempConfig = newConfiguration();
            return tempConfig.makeConfigurationReader().makeConfiguration(source);
        }

        /// <summary>Makes a configuration of the most capable edition whose class is present in the program.</summary>
        private static Configuration newConfiguration()
        {
            foreach (string name in new[] { "Saxon.Eej.config.EnterpriseConfiguration", "Saxon.Eej.config.ProfessionalConfiguration" })
            {
                Type t = typeof(Configuration).Assembly.GetType(name);
                if (t != null)
                {
                    return (Configuration)Activator.CreateInstance(t);
                }
            }
            return new Configuration();
        }

        protected internal virtual ConfigurationReader makeConfigurationReader()
        {
            return new ConfigurationReader();
        }

        /// <summary>Instantiates a configuration class by name.</summary>
        public static Configuration instantiateConfiguration(string className, Saxon.Ejava.lang.ClassLoader classLoader)
        {
            Type t = Type.GetType(className);
            if (t == null)
            {
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    t = asm.GetType(className);
                    if (t != null) break;
                }
            }
            if (t == null || !typeof(Configuration).IsAssignableFrom(t))
            {
                throw new Exception("Cannot load configuration class " + className);
            }
            return (Configuration)Activator.CreateInstance(t);
        }

        public virtual string getEditionCode()
        {
            return "HE";
        }

        /// <summary>A title naming the edition and platform.</summary>
        public string getProductTitle()
        {
            return Saxon.Hej.Version.getProductName() + ", edition " + getEditionCode() + ", on " + Version.platform.getPlatformVersion();
        }

        // ---------------------------------------------------------------- properties and features

        public virtual void setConfigurationProperty(string name, object value)
        {
            FeatureData data = FeatureIndex.getData(name);
            if (data == null)
            {
                if (name.StartsWith("http://saxon.sf.net/") && !name.StartsWith("http://saxon.sf.net/feature/"))
                {
                    namedProperties[name] = value;
                    return;
                }
                throw new Saxon.Ejava.lang.IllegalArgumentException("Unknown configuration property " + name);
            }
            setFeature(data, value);
        }

        public void setConfigurationProperty<T>(Feature<T> feature, T value)
        {
            setFeature(feature.getData(), value);
        }

        public T getConfigurationProperty<T>(Feature<T> feature)
        {
            object value = getFeature(feature.getData());
            if (value == null)
            {
                // A feature with no stored value and no default throws here when T is a value
                // type, such as an int feature, and returns null or default for reference types.
                // Saxon instead returns the feature's built-in default.
                if (default(T) != null)
                {
                    throw new NotSupportedException("No value is set for " + feature.name +
                        ": its default is known only to the full engine, which this stand-in does not contain");
                }
                return default(T);
            }
            if (value is T t)
            {
                return t;
            }
            return (T)Convert.ChangeType(value is string s && typeof(T) == typeof(bool) ? (object)parseBoolean(feature.name, s) : value, typeof(T));
        }

        public bool getBooleanProperty(Feature<bool> feature)
        {
            return getConfigurationProperty(feature);
        }

        /// <summary>Sets a feature; the subclasses override this to handle their own features.</summary>
        public virtual void setFeature(FeatureData feature, object value)
        {
            int code = feature.code;
            if (booleanFeatures.contains(code))
            {
                internalSetBooleanProperty(code, feature.uri, value);
                return;
            }
            switch (code)
            {
                case FeatureCode.XSD_VERSION:
                    string v = requireString(feature.uri, value);
                    if (v == "1.0")
                    {
                        xsdVersion = XSD10;
                    }
                    else if (v == "1.1")
                    {
                        xsdVersion = XSD11;
                    }
                    else
                    {
                        throw new Saxon.Ejava.lang.IllegalArgumentException("XSD version must be 1.0 or 1.1");
                    }
                    getConversionRules().setXsdVersion(xsdVersion);
                    break;
                case FeatureCode.SCHEMA_VALIDATION_MODE:
                    string mode = requireString(feature.uri, value);
                    defaultParseOptions.setSchemaValidationMode(Validation.getCode(mode));
                    otherProperties[code] = mode;
                    break;
                case FeatureCode.XPATH_VERSION_FOR_XSD:
                    otherProperties[code] = requireInteger(feature.uri, value);
                    break;
                default:
                    otherProperties[code] = value;
                    break;
            }
        }

        /// <summary>Reads a feature; the subclasses override this to answer their own features.</summary>
        protected internal virtual object getFeature(FeatureData feature)
        {
            int code = feature.code;
            if (booleanFeatures.contains(code))
            {
                return booleanProperties.TryGetValue(code, out bool b) ? b : (feature.defaultValue ?? false);
            }
            if (code == FeatureCode.XSD_VERSION)
            {
                return xsdVersion == XSD10 ? "1.0" : "1.1";
            }
            return otherProperties.TryGetValue(code, out object v) ? v : feature.defaultValue;
        }

        /// <summary>Stores a boolean feature, accepting a bool or one of the usual boolean strings.</summary>
        protected internal void internalSetBooleanProperty(int code, string name, object value)
        {
            bool b = value is bool bv ? bv : parseBoolean(name, value == null ? null : value.ToString());
            booleanProperties[code] = b;
            if (code == FeatureCode.DTD_VALIDATION || code == FeatureCode.DTD_VALIDATION_RECOVERABLE)
            {
                // DTD validation on gives strict mode, made lax (errors become warnings) when recoverable.
                bool recover = booleanProperties.TryGetValue(FeatureCode.DTD_VALIDATION_RECOVERABLE, out bool r) && r;
                defaultParseOptions.setDTDValidationMode(!booleanProperties.TryGetValue(FeatureCode.DTD_VALIDATION, out bool on) || !on
                    ? Validation.SKIP : recover ? Validation.LAX : Validation.STRICT);
            }
        }

        private static bool parseBoolean(string name, string value)
        {
            switch (value == null ? null : value.Trim())
            {
                case "true":
                case "on":
                case "yes":
                case "1":
                    return true;
                case "false":
                case "off":
                case "no":
                case "0":
                    return false;
                default:
                    throw new Saxon.Ejava.lang.IllegalArgumentException(name + " must be a boolean");
            }
        }

        protected internal int requireInteger(string propertyName, object value)
        {
            if (value is int i)
            {
                return i;
            }
            if (value is string s && int.TryParse(s.Trim(), out int n))
            {
                return n;
            }
            throw new Saxon.Ejava.lang.IllegalArgumentException(propertyName + " must be an integer");
        }

        protected internal string requireString(string propertyName, object value)
        {
            if (value is string s)
            {
                return s;
            }
            throw new Saxon.Ejava.lang.IllegalArgumentException("The value of " + propertyName + " must be a string");
        }

        /// <summary>Creates an instance of the named class, which must be of the required type.</summary>
        protected internal object instantiateClassName(string propertyName, object value, Type requiredClass)
        {
            if (!(value is string className))
            {
                throw new Saxon.Ejava.lang.IllegalArgumentException(propertyName + " must be a string");
            }
            Type t = Type.GetType(className);
            if (t == null || !requiredClass.IsAssignableFrom(t))
            {
                throw new Saxon.Ejava.lang.IllegalArgumentException("Class " + className + " for " + propertyName +
                    " was not found or is not a " + requiredClass.Name);
            }
            return Activator.CreateInstance(t);
        }

        public bool isTiming()
        {
            return getBooleanProperty(Feature<bool>.TIMING);
        }

        public bool isValidationWarnings()
        {
            return getBooleanProperty(Feature<bool>.VALIDATION_WARNINGS);
        }

        public bool isLineNumbering()
        {
            // This always gives false in this stub, because nothing in it ever assigns
            // lineNumbering, and a LINE_NUMBERING value passed to setFeature only lands in
            // otherProperties. In Saxon, turning that feature on makes this return true.
            return lineNumbering;
        }

        public int getXsdVersion()
        {
            return xsdVersion;
        }

        // ---------------------------------------------------------------- licensing hooks

        /// <summary>This base configuration has no licensed features; the subclasses override this.</summary>
        public virtual bool isLicensedFeature(int feature)
        {
            return false;
        }

        public virtual void checkLicensedFeature(int feature, string name, int localLicenseId)
        {
            throw new LicenseException("Requested feature (" + name + ") requires a licensed edition, but the current Configuration is an instance of " +
                GetType().FullName, LicenseException.WRONG_CONFIGURATION);
        }

        public virtual bool isFeatureAllowedBySecondaryLicense(int localLicenseId, int feature)
        {
            return false;
        }

        public virtual string getLicenseFeature(string name)
        {
            return null;
        }

        public virtual int registerLocalLicense(string dmk)
        {
            throw new LicenseException("Local licenses need a licensed edition", LicenseException.WRONG_CONFIGURATION);
        }

        public virtual void disableLicensing()
        {
        }

        public virtual void displayLicenseMessage()
        {
        }

        public virtual void importLicenseDetails(Configuration other)
        {
        }

        protected internal virtual void needEnterpriseEdition()
        {
            throw new NotSupportedException("This operation needs the enterprise edition of the configuration");
        }

        // ---------------------------------------------------------------- shared resources

        public NamePool getNamePool()
        {
            return namePool;
        }

        public Logger getLogger()
        {
            return logger;
        }

        public virtual TypeHierarchy getTypeHierarchy()
        {
            if (typeHierarchy == null)
            {
                typeHierarchy = new TypeHierarchy(this);
            }
            return typeHierarchy;
        }

        public ConversionRules getConversionRules()
        {
            if (conversionRules == null)
            {
                conversionRules = new ConversionRules();
                conversionRules.setXsdVersion(xsdVersion);
            }
            return conversionRules;
        }

        public ParseOptions getParseOptions()
        {
            return defaultParseOptions;
        }

        public JJ_ResourceResolver getResourceResolver()
        {
            if (resourceResolver == null)
            {
                resourceResolver = new Saxon.Callbacks.DirectResourceResolver(this);
            }
            return resourceResolver;
        }

        public SerializerFactory getSerializerFactory()
        {
            return serializerFactory;
        }

        public void setSerializerFactory(SerializerFactory factory)
        {
            serializerFactory = factory;
        }

        public void setStaticQueryContextFactory(StaticQueryContextFactory factory)
        {
            staticQueryContextFactory = factory;
        }

        public SerializationProperties obtainDefaultSerializationProperties()
        {
            if (defaultSerializationProperties == null)
            {
                defaultSerializationProperties = new SerializationProperties();
            }
            return defaultSerializationProperties;
        }

        public Debugger getDebugger()
        {
            return debugger;
        }

        public TreeStatistics getTreeStatistics()
        {
            if (treeStatistics == null)
            {
                treeStatistics = new TreeStatistics();
            }
            return treeStatistics;
        }

        public FunctionLibraryList getIntegratedFunctionLibrary()
        {
            if (integratedFunctionLibrary == null)
            {
                integratedFunctionLibrary = new FunctionLibraryList();
            }
            return integratedFunctionLibrary;
        }

        public CompilerInfo getDefaultXsltCompilerInfo()
        {
            return defaultXsltCompilerInfo;
        }

        public virtual CompilerInfo makeCompilerInfo()
        {
            return new CompilerInfo(this);
        }

        public PipelineConfiguration makePipelineConfiguration()
        {
            PipelineConfiguration pipe = new PipelineConfiguration(this);
            pipe.setParseOptions(new ParseOptions(defaultParseOptions));
            pipe.setErrorReporter(makeErrorReporter());
            return pipe;
        }

        public ErrorReporter makeErrorReporter()
        {
            return new StandardErrorReporter(getLogger());
        }

        /// <summary>Reports an error through a new error reporter, unless it has been reported already.</summary>
        public void reportFatalError(XPathException err)
        {
            if (!err.hasBeenReported())
            {
                makeErrorReporter().report(new XmlProcessingException(err));
                err.setHasBeenReported(true);
            }
        }

        /// <summary>
        /// Looks up a collation by URI: the codepoint collation, or a UCA or parameterized
        /// collation URI, which is made by the .NET collation factory of this program from the
        /// URI's query parameters. Other URIs are unknown.
        /// </summary>
        public StringCollator getCollation(string collationName)
        {
            if (collationName == null || collationName == NamespaceConstant.CODEPOINT_COLLATION_URI)
            {
                return CodepointCollator.getInstance();
            }
            lock (collations)
            {
                if (collations.TryGetValue(collationName, out StringCollator known))
                {
                    return known;
                }
                if (!collationName.StartsWith("http://www.w3.org/2013/collation/UCA") &&
                    !collationName.StartsWith("http://saxon.sf.net/collation"))
                {
                    throw new XPathException("Unknown collation " + collationName, "FOCH0002");
                }
                Saxon.Ejava.util.Properties props = new Saxon.Ejava.util.Properties();
                int q = collationName.IndexOf('?');
                if (q >= 0)
                {
                    foreach (string param in collationName.Substring(q + 1).Split(';', '&'))
                    {
                        int eq = param.IndexOf('=');
                        if (eq > 0)
                        {
                            props.setProperty(param.Substring(0, eq), param.Substring(eq + 1));
                        }
                    }
                }
                StringCollator c = Saxon.Impl.Helpers.DotNetCollationFactory.makeCollation(this, collationName, props);
                collations[collationName] = c;
                return c;
            }
        }

        /// <summary>Tests whether a code point is a valid XML 1.0 character.</summary>
        public IntPredicateProxy getValidCharacterChecker()
        {
            // This stub always tests against the XML 1.0 character ranges. Saxon chooses the XML
            // 1.1 checker instead when the configuration is set to XML 1.1.
            return IntPredicateLambda.of(c => c == 0x9 || c == 0xA || c == 0xD || (c >= 0x20 && c <= 0xD7FF) ||
                                              (c >= 0xE000 && c <= 0xFFFD) || (c >= 0x10000 && c <= 0x10FFFF));
        }

        public string getDefaultCollationName()
        {
            // This stub always names the Unicode codepoint collation. Saxon returns the default
            // collation set on the configuration, which can be changed from the codepoint one.
            return NamespaceConstant.CODEPOINT_COLLATION_URI;
        }

        public virtual TypeChecker getTypeChecker(bool backwardsCompatible)
        {
            // The backwardsCompatible argument is ignored, so the same kind of checker comes back
            // either way. Saxon gives a checker with XPath 1.0 compatibility rules when it is
            // true.
            return new TypeChecker();
        }

        public virtual ExpressionPresenter newExpressionExporter(string target, Stream destination, StylesheetPackage rootPackage)
        {
            throw new XPathException("Exporting a stylesheet needs a licensed edition");
        }

        public StaticQueryContext newStaticQueryContext()
        {
            return makeStaticQueryContext(true);
        }

        protected internal virtual StaticQueryContext makeStaticQueryContext(bool copyFromDefault)
        {
            return staticQueryContextFactory.newStaticQueryContext(this, copyFromDefault);
        }

        /// <summary>A core function as a function item: fn:data#1 atomizes its argument; the others need the full engine.</summary>
        public Function makeSystemFunction(string localName, int arity)
        {
            if (localName == "data" && arity == 1)
            {
                return new CallableFunction(1,
                    new CallableDelegate((context, args) => SequenceTool.toGroundedValue(new Saxon.Hej.tree.iter.AtomizingIterator(args[0].iterate()))),
                    new SpecificFunctionType(new[] { Saxon.Hej.value.SequenceType.ANY_SEQUENCE }, Saxon.Hej.value.SequenceType.ATOMIC_SEQUENCE));
            }
            // Only fn:data#1 is built above, and any other name or arity throws
            // NotSupportedException. Saxon resolves every core function of its function library
            // here.
            throw new NotSupportedException("System function lookup: needs the full engine, which this stand-in does not contain");
        }

        public TreeInfo buildDocumentTree(Source source)
        {
            // This stub always throws. In Saxon this parses the source and returns the tree built
            // from it.
            throw new NotSupportedException("Building a document tree: needs the full engine, which this stand-in does not contain");
        }

        // ---------------------------------------------------------------- factories overridden by the editions

        public virtual PackageLoaderHE makePackageLoader()
        {
            return new PackageLoaderHE(this);
        }

        public virtual StyleNodeFactory makeStyleNodeFactory(Compilation compilation)
        {
            return new StyleNodeFactory(this, compilation);
        }

        public virtual StylesheetPackage makeStylesheetPackage()
        {
            return new StylesheetPackage(this);
        }

        public virtual AccumulatorRegistry makeAccumulatorRegistry()
        {
            return new AccumulatorRegistry();
        }

        public virtual UserFunction newUserFunction(bool memoFunction, FunctionStreamability streamability)
        {
            return new UserFunction();
        }

        public virtual SimpleMode makeMode(StructuredQName modeName, CompilerInfo compilerInfo)
        {
            return new SimpleMode(modeName);
        }

        public virtual TemplateRule makeTemplateRule()
        {
            return new TemplateRule();
        }

        public virtual SlotManager makeSlotManager()
        {
            return new SlotManager();
        }

        public virtual XPathContextMajor.ThreadManager makeThreadManager()
        {
            return null;
        }

        public virtual XPathParser newExpressionParser(string language, bool updating, int languageVersion)
        {
            // This stub always throws, whatever the language or version. Saxon returns an XPath or
            // XQuery parser for the requested language.
            throw new NotSupportedException("Expression parser for " + language + ": needs the full engine, which this stand-in does not contain");
        }

        public virtual BuiltInFunctionSet getXQueryUpdateFunctionSet()
        {
            return null;
        }

        public virtual SystemFunction bindSaxonExtensionFunction(string localName, int arity)
        {
            throw new NotSupportedException("Extension function saxon:" + localName + ": needs a licensed edition");
        }

        public virtual void addExtensionBinders(FunctionLibraryList list)
        {
        }

        public virtual Function getSystemFunction(StructuredQName name, int arity)
        {
            throw new NotSupportedException("System function lookup: needs the full engine, which this stand-in does not contain");
        }

        public virtual FunctionLibraryList getBuiltInExtensionLibraryList()
        {
            if (builtInExtensionLibraryList == null)
            {
                builtInExtensionLibraryList = new FunctionLibraryList();
            }
            return builtInExtensionLibraryList;
        }

        public virtual bool isExtensionElementAvailable(StructuredQName qName)
        {
            return false;
        }

        /// <summary>Resolves a source into an active source; the base configuration knows none of the special kinds.</summary>
        public virtual ActiveSource resolveSource(Source source, Configuration config)
        {
            return source as ActiveSource;
        }

        public virtual OptimizerOptions getOptimizerOptions()
        {
            return optimizerOptions;
        }

        public virtual Optimizer obtainOptimizer()
        {
            if (optimizer == null)
            {
                optimizer = new Optimizer(this);
                if (optimizerOptions != null)
                {
                    optimizer.setOptimizerOptions(optimizerOptions);
                }
            }
            return optimizer;
        }

        public virtual Optimizer obtainOptimizer(OptimizerOptions options)
        {
            Optimizer opt = new Optimizer(this);
            opt.setOptimizerOptions(options);
            return opt;
        }

        public virtual bool isGenerateByteCode(HostLanguage hostLanguage)
        {
            return false;
        }

        public virtual bool isDeferredByteCode(HostLanguage hostLanguage)
        {
            return false;
        }

        public virtual bool isJITEnabled()
        {
            return false;
        }

        public virtual XQueryExpression makeXQueryExpression(Expression exp, QueryModule mainModule, bool streaming)
        {
            return new XQueryExpression(exp, mainModule, streaming);
        }

        public virtual RegularExpression compileRegularExpression(UnicodeString regex, string flags, string hostLanguage, IList<string> warnings)
        {
            return new Saxon.Hej.regex.DotNetRegularExpression(regex, flags, hostLanguage);
        }

        public virtual SequenceIterator getMultithreadedItemMappingIterator(SequenceIterator @base, ItemMappingFunction action)
        {
            return new ItemMappingIterator(@base, action);
        }

        public virtual Sequence makeClosure(Expression expression, int @ref, XPathContext context)
        {
            // This stub always throws. Saxon returns a lazily evaluated value (a closure) over the
            // expression in the given context.
            throw new NotSupportedException("Lazy evaluation: needs the full engine, which this stand-in does not contain");
        }

        public virtual GroundedValue makeSequenceExtent(Expression expression, int @ref, XPathContext context)
        {
            return SequenceTool.toGroundedValue(expression.iterate(context));
        }

        public virtual ContextItemStaticInfo makeContextItemStaticInfo(ItemType itemType, bool maybeUndefined)
        {
            return new ContextItemStaticInfo(itemType, maybeUndefined);
        }

        public virtual ContextItemStaticInfo getDefaultContextItemStaticInfo()
        {
            return new ContextItemStaticInfo(AnyItemType.getInstance(), true);
        }

        public virtual Func<SequenceIterator, FocusTrackingIterator> getFocusTrackerFactory(Executable exec, bool multithreaded)
        {
            return (iter) => new FocusTrackingIterator(iter);
        }

        public virtual PendingUpdateList newPendingUpdateList()
        {
            throw new NotSupportedException("XQuery Update needs the enterprise edition");
        }

        public virtual FilterFactory makeDocumentProjector(PathMap.PathMapRoot map)
        {
            throw new NotSupportedException("Document projection needs the enterprise edition");
        }

        public virtual FilterFactory makeDocumentProjector(XQueryExpression exp)
        {
            return null;
        }

        public virtual bool isStreamabilityEnabled()
        {
            return false;
        }

        public virtual bool isStreamedNode(NodeInfo node)
        {
            return false;
        }

        public virtual Receiver makeStreamingTransformer(Mode mode, ParameterSet ordinaryParams, ParameterSet tunnelParams, Outputter @out, XPathContext context)
        {
            throw new NotSupportedException("Streaming needs the enterprise edition");
        }

        public virtual Expression makeStreamInstruction(Expression hrefExp, Expression body, bool streaming,
            ParseOptions options, PackageData packageData, Location location, RetainedStaticContext rsc)
        {
            // This stub always throws. In Saxon the base configuration builds a non-streaming
            // xsl:source-document instruction from these arguments.
            throw new NotSupportedException("Non-streaming xsl:source-document: needs the full engine, which this stand-in does not contain");
        }

        public virtual void checkStrictStreamability(XSLTemplate template, Expression body)
        {
        }

        // ---------------------------------------------------------------- schema hooks (no schema support in the base)

        public virtual bool isSchemaAvailable(string targetNamespace)
        {
            return false;
        }

        public virtual ISet<string> getImportedNamespaces()
        {
            return new HashSet<string>();
        }

        public virtual void sealNamespace(string @namespace)
        {
        }

        public virtual ICollection<GlobalParam> getDeclaredSchemaParameters()
        {
            return null;
        }

        public virtual IEnumerable<SchemaType> getExtensionsOfType(SchemaType type)
        {
            return new List<SchemaType>();
        }

        public virtual void addSchemaSource(Source schemaSource, ErrorReporter errorReporter)
        {
            needEnterpriseEdition();
        }

        public virtual void addSchemaForBuiltInNamespace(string @namespace)
        {
        }

        public virtual string readSchema(PipelineConfiguration pipe, string baseURI, string schemaLocation, string expected)
        {
            needEnterpriseEdition();
            return null;
        }

        public virtual void readMultipleSchemas(PipelineConfiguration pipe, string baseURI, IList<string> schemaLocations, string expected)
        {
            needEnterpriseEdition();
        }

        public virtual string readInlineSchema(NodeInfo root, string expected, ErrorReporter errorReporter)
        {
            needEnterpriseEdition();
            return null;
        }

        public virtual void importComponents(Source source)
        {
            needEnterpriseEdition();
        }

        public virtual void exportComponents(Receiver @out)
        {
            needEnterpriseEdition();
        }

        public virtual void clearSchemaCache()
        {
        }

        public virtual SchemaDeclaration getElementDeclaration(int fingerprint)
        {
            return null;
        }

        public virtual SchemaDeclaration getElementDeclaration(StructuredQName qName)
        {
            return null;
        }

        public virtual SchemaDeclaration getAttributeDeclaration(int fingerprint)
        {
            return null;
        }

        public virtual SchemaDeclaration getAttributeDeclaration(StructuredQName attributeName)
        {
            return null;
        }

        public virtual SchemaType getSchemaType(StructuredQName name)
        {
            if (name.hasURI(NamespaceConstant.SCHEMA))
            {
                return BuiltInType.getSchemaTypeByLocalName(name.getLocalPart());
            }
            return null;
        }

        public virtual UnionType makeUserUnionType(IList<AtomicType> memberTypes)
        {
            return null;
        }

        public virtual bool isDeclaredNotation(string uri, string local)
        {
            return false;
        }

        public virtual void checkTypeDerivationIsOK(SchemaType derived, SchemaType @base, int block)
        {
        }

        public virtual void prepareValidationReporting(XPathContext context, ParseOptions options)
        {
        }

        public virtual Receiver getDocumentValidator(Receiver receiver, string systemId, ParseOptions validationOptions, Location initiatingLocation)
        {
            return receiver;
        }

        public virtual Receiver getElementValidator(Receiver receiver, ParseOptions options, Location location)
        {
            return receiver;
        }

        public virtual SimpleType validateAttribute(StructuredQName nodeName, UnicodeString value, int validation)
        {
            return BuiltInAtomicType.UNTYPED_ATOMIC;
        }

        public virtual Receiver getAnnotationStripper(Receiver destination)
        {
            return destination;
        }

        public virtual InvalidityReportGenerator createValidityReporter()
        {
            needEnterpriseEdition();
            return null;
        }

        public virtual SchemaURIResolver makeSchemaURIResolver(JJ_ResourceResolver resolver)
        {
            return null;
        }
    }
}
