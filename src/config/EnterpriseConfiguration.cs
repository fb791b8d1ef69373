/*
 * Extends the professional configuration with schema handling, validation pipelines, streaming,
 * multithreading, bytecode and optimizer choices, with many factory methods choosing an enterprise
 * or plain implementation from license bits that setLicensedFeatures builds and testFeature
 * checks. Schema state lives in two coupled structures: superSchema, into which addSchema copies
 * every prepared schema, and namespaceStatus, which records per target namespace whether
 * components were imported, pre-examined or sealed. readSchema, addSchema and
 * addSchemaForBuiltInNamespace consult and update both. Options arrive through setFeature and are
 * read back through getFeature, with unknown codes passed to the base class. The two validator
 * factories build chains of receivers that all share one ValidationContext.
 */
using Saxon.Api;
using Saxon.Eej.ee.config;
using Saxon.Eej.ee.extfn;
using Saxon.Eej.ee.extfn.js;
using Saxon.Eej.ee.optim;
using Saxon.Eej.ee.parallel;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Eej.ee.update;
using Saxon.Eej.ee.validate;
using Saxon.Eej.expr;
using Saxon.Eej.trans;
using Saxon.Eej.xsltextn.style;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.@event;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.query;
using Saxon.Hej.regex;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize;
using Saxon.Hej.str;
using Saxon.Hej.style;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;

namespace Saxon.Eej.config
{
    /// <summary>
    /// Holds the mutable settings and schema registry for one configuration. Most methods read
    /// license bits, optimizer options or boolean properties at call time, so changing a feature
    /// affects objects created afterwards, not those already built.
    /// </summary>
    public sealed class EnterpriseConfiguration : ProfessionalConfiguration
    {
        /// <summary>
        /// Maps a target namespace URI to one of the status constants described above
        /// getNamespaceStatus. An absent key means SCHEMA_NOT_REQUESTED, because setNamespaceStatus
        /// removes the key instead of storing that value. The accessors synchronize on this object.
        /// </summary>
        private Dictionary<string, int> namespaceStatus = new Dictionary<string, int>();

        /// <summary>
        /// Holds two integers, minimum then maximum, that setOccurrenceLimits keeps at 1 &lt;=
        /// minimum &lt; maximum; getFeature renders the defaults as "100,250".
        /// </summary>
        private int[] occurrenceLimits = new int[] { 100, 250 };

        /// <summary>
        /// Returned by getFeature for DEBUG_BYTE_CODE_DIR and replaced by the ToString of whatever
        /// value setFeature receives for that code.
        /// </summary>
        private string debugByteCodeDirectory = "Saxon-bytecode";

        /// <summary>
        /// Bit set of LicenseFeature flags, rebuilt by setLicensedFeatures and tested by
        /// testFeature with a bitwise AND.
        /// </summary>
        private int licensedFeatures;

        /// <summary>
        /// Starts at the processor count reported when the configuration is constructed; setFeature
        /// can overwrite it with any integer that requireInteger accepts, and
        /// getResultDocumentThreadsLimit hands it out.
        /// </summary>
        private int resultDocumentThreadsLimit = Runtime.getRuntime().availableProcessors();

        /// <summary>
        /// This and the next two limits are only stored and read back through setFeature and
        /// getFeature here; whatever uses them reads them through getFeature.
        /// </summary>
        private int thresholdForCompilingTypes = 100;

        private int thresholdForInliningFunctions = 100;

        private int maxCompiledClasses = 10000;

        /// <summary>
        /// Empty means "not decided yet": isStreamabilityEnabled fills it from the license on its
        /// first call and caches the result. An explicit setStreamabilityEnabled before or after
        /// that call overrides the derived value.
        /// </summary>
        private Optional<bool> streamabilityEnabled = Optional<bool>.empty();

        /// <summary>
        /// Resolver installed by setSchemaURIResolver; while it stays null, getSchemaURIResolver
        /// falls back to standardSchemaResolver, so callers never see null.
        /// </summary>
        private SchemaURIResolver schemaURIResolver = null;

        private readonly SchemaURIResolver standardSchemaResolver;

        /// <summary>
        /// Accumulates the components of every schema added to the configuration; all element,
        /// attribute, type and notation lookups go to it. readSchema also uses it as its lock
        /// object, and clearSchemaCache replaces it with a fresh, empty schema.
        /// </summary>
        private PreparedSchema superSchema;

        /// <summary>
        /// Compiled expressions keyed by host language, flags, "=" and pattern text; filled only
        /// while the REGEX_CACHE optimizer option is set.
        /// </summary>
        private readonly ConcurrentDictionary<string, RegularExpression> regexCache = new ConcurrentDictionary<string, RegularExpression>();

        /// <summary>
        /// Counts cache lookups made by compileRegularExpression; compared with the cache size to
        /// decide whether caching is worth keeping.
        /// </summary>
        private long regexAttempts = 0;

        private MultithreadingFactory multithreadingFactory;

        /// <summary>
        /// The multithreading factory is built first and receives this half-built configuration.
        /// Multithreading and bytecode generation both default to on, and the full enterprise
        /// optimizer options are copied into the default XSLT compiler info so compilers started
        /// from the defaults begin fully optimized. The standard schema resolver and the empty
        /// superSchema are created last.
        /// </summary>
        public EnterpriseConfiguration()
        {
            multithreadingFactory = new MultithreadingFactory(this);
            internalSetBooleanProperty(FeatureCode.ALLOW_MULTITHREADING, "http://saxon.sf.net/feature/allow-multithreading", true);
            internalSetBooleanProperty(FeatureCode.GENERATE_BYTE_CODE, "http://saxon.sf.net/feature/generateByteCode", true);
            setStaticQueryContextFactory(new EEStaticQueryContextFactory(this));
            optimizerOptions = OptimizerOptions.FULL_EE_OPTIMIZATION;
            defaultXsltCompilerInfo.setOptimizerOptions(optimizerOptions);
            standardSchemaResolver = new StandardSchemaResolver(this);
            superSchema = new PreparedSchema(this);
        }

        /*@NotNull*/
        protected internal override StaticQueryContext makeStaticQueryContext(bool copyFromDefault)
        {
            // After the base class builds the context, its schema-aware flag is copied from the
            // default static context when one exists, so making the default schema-aware carries
            // into every context made afterwards.
            StaticQueryContext sqContext = base.makeStaticQueryContext(copyFromDefault);
            if (defaultStaticQueryContext != null)
            {
                sqContext.setSchemaAware(defaultStaticQueryContext.isSchemaAware());
            }
            return sqContext;
        }

        /*@NotNull*/
        public override string getEditionCode()
        {
            return "EE";
        }

        /// <summary>
        /// Handles the enterprise-only feature codes and passes all other codes to the base class.
        /// Several cases parse loosely typed values, so the branch taken depends on the value's
        /// runtime type as well as its content.
        /// </summary>
        public override void setFeature(FeatureData feature, object value)
        {
            int id = feature.code;
            string featureName = FeatureIndex.getData(id).uri;
            switch (id) {
            case FeatureCode.GENERATE_BYTE_CODE:
                // Boolean values set the flag and leave byteCodeThreshold alone. The string words
                // are tested before the int check, so "0" turns bytecode off rather than setting a
                // threshold of zero; "true" turns it on and sets the threshold to 0, which
                // isDeferredByteCode reads as "compile immediately".
                if (value is bool) {
                    internalSetBooleanProperty(id, featureName, value);
                } else if ("true".Equals(value) || "on".Equals(value) || "yes".Equals(value) || "1".Equals(value)) {
                    internalSetBooleanProperty(id, featureName, true);
                    byteCodeThreshold = 0;
                } else if ("false".Equals(value) || "off".Equals(value) || "no".Equals(value) || "0".Equals(value)) {
                    internalSetBooleanProperty(id, featureName, false);
                } else if (value is int) {
                    // A boxed int turns bytecode on and uses the number as the threshold. Any
                    // other value is parsed from its string form; for example "25" reaches the
                    // final branch, enables bytecode and sets byteCodeThreshold to 25, while "abc"
                    // raises IllegalArgumentException.
                    internalSetBooleanProperty(id, featureName, true);
                    byteCodeThreshold = (int) value;
                } else {
                    internalSetBooleanProperty(id, featureName, true);
                    try {
                        byteCodeThreshold = Utils.ParseInt(value.ToString());
                    } catch (NumberFormatException) {
                        throw new IllegalArgumentException("Value of " + featureName + " must be a boolean or an integer");
                    }
                }
                break;
            case FeatureCode.THRESHOLD_FOR_HOTSPOT_BYTE_CODE:
                // A count of zero or less switches this hotspot feature off and keeps the previous
                // byteCodeThreshold; a positive count, say 50, switches it on and sets the
                // threshold to 50.
                int count = requireInteger(featureName, value);
                if (count <= 0) {
                    internalSetBooleanProperty(id, featureName, (object) false);
                } else {
                    internalSetBooleanProperty(id, featureName, (object) true);
                    byteCodeThreshold = count;
                }
                break;
            case FeatureCode.DEBUG_BYTE_CODE_DIR:
                debugByteCodeDirectory = value.ToString();
                break;
            case FeatureCode.OCCURRENCE_LIMITS:
                // Expects "min,max". A comma index below 1 rejects both a missing comma (-1) and a
                // leading comma (0). For "100,250" the comma sits at index 3, giving min 100 and
                // max 250. A range rejected by setOccurrenceLimits raises
                // IllegalArgumentException, which is not caught here and reaches the caller.
                string s = value.ToString();
                int comma = s.IndexOf(',');
                if (comma < 1) {
                    throw new IllegalArgumentException("Value of " + featureName + "must be two integers, comma-separated");
                }
                try {
                    int min = Utils.ParseInt(s.Substring(0, comma));
                    int max = Utils.ParseInt(s.Substring(comma + 1));
                    setOccurrenceLimits(min, max);
                } catch (NumberFormatException) {
                    throw new IllegalArgumentException("Value of " + featureName + "must be two integers, comma-separated");
                }
                break;
            case FeatureCode.RESULT_DOCUMENT_THREADS:
                resultDocumentThreadsLimit = requireInteger(featureName, value);
                break;
            case FeatureCode.SCHEMA_URI_RESOLVER:
                // Only an object that already implements SchemaURIResolver is accepted here; the
                // _CLASS variant below takes whatever instantiateClassName produces and casts it.
                if (!(value is SchemaURIResolver)) {
                    throw new IllegalArgumentException("SCHEMA_URI_RESOLVER value must be an instance of net.sf.saxon.lib.SchemaURIResolver");
                }
                setSchemaURIResolver((SchemaURIResolver) value);
                break;
            case FeatureCode.SCHEMA_URI_RESOLVER_CLASS:
                setSchemaURIResolver((SchemaURIResolver) instantiateClassName(featureName, value, typeof(SchemaURIResolver)));
                break;
            case FeatureCode.STREAMABILITY:
                // The inner cases end in return or throw, so control never falls through into the
                // next outer case. Only "off" and "standard" are accepted; "extended" gets its own
                // message.
                switch (requireString(featureName, value))
                {
                    case "off":
                        setStreamabilityEnabled(false);
                        return;
                    case "standard":
                        setStreamabilityEnabled(true);
                        return;
                    case "extended":
                        throw new IllegalArgumentException("The value STREAMABILITY = 'extended' is no longer recognized");
                    default:
                        throw new IllegalArgumentException("Unrecognized value STREAMABILITY = '" + value + "': must be 'off' or 'standard'");
                }
            case FeatureCode.THRESHOLD_FOR_COMPILING_TYPES:
                thresholdForCompilingTypes = requireInteger(featureName, value);
                break;
            case FeatureCode.THRESHOLD_FOR_FUNCTION_INLINING:
                thresholdForInliningFunctions = requireInteger(featureName, value);
                break;
            case FeatureCode.MAX_COMPILED_CLASSES:
                maxCompiledClasses = requireInteger(featureName, value);
                break;
            default:
                base.setFeature(feature, value);
                break;
            }
        }

        /// <summary>
        /// Boolean feature codes go straight to the base class, so the switch below only answers
        /// for the non-boolean settings this class owns.
        /// </summary>
        protected internal override object getFeature(FeatureData feature)
        {
            int id = feature.code;
            if (Configuration.booleanFeatures.contains(id))
            {
                return base.getFeature(feature);
            }
            switch (id)
            {
                case FeatureCode.DEBUG_BYTE_CODE_DIR:
                    return debugByteCodeDirectory;
                case FeatureCode.OCCURRENCE_LIMITS:
                    // Rebuilds the "min,max" form that setFeature parses, so a value read here can
                    // be passed back unchanged.
                    return occurrenceLimits[0].ToString() + "," + occurrenceLimits[1].ToString();
                case FeatureCode.THRESHOLD_FOR_COMPILING_TYPES:
                    return thresholdForCompilingTypes;
                case FeatureCode.THRESHOLD_FOR_FUNCTION_INLINING:
                    return thresholdForInliningFunctions;
                case FeatureCode.MAX_COMPILED_CLASSES:
                    return maxCompiledClasses;
                case FeatureCode.RESULT_DOCUMENT_THREADS:
                    return resultDocumentThreadsLimit;
                case FeatureCode.SCHEMA_URI_RESOLVER:
                    return getSchemaURIResolver();
                case FeatureCode.SCHEMA_URI_RESOLVER_CLASS:
                    // Reports the Name of the effective resolver's runtime type, which is the
                    // standard resolver's type when none has been installed.
                    return getSchemaURIResolver().GetType().Name;
                case FeatureCode.STREAMABILITY:
                    // Reading this triggers the lazy, license-based decision inside
                    // isStreamabilityEnabled when no explicit choice has been made.
                    return isStreamabilityEnabled() ? "standard" : "off";
                default:
                    return base.getFeature(feature);
            }
        }

        /// <summary>
        /// Checks run in order: a secondary license tied to a package id (callers pass -1 when
        /// there is none) can approve the feature outright; otherwise a missing license is
        /// force-loaded, and any failure becomes a LicenseException whose message names the
        /// requested feature, keeping the original reason code or using CANNOT_READ. After the
        /// license is known to be loaded, reportIfMissingLicenseFeature makes the final decision.
        /// </summary>
        public override void checkLicensedFeature(int feature, string name, int localLicenseId)
        {
            if (localLicenseId >= 0 && isFeatureAllowedBySecondaryLicense(localLicenseId, feature))
            {
                return; //OK
            }
            if (isLicenseNotFound())
            {
                try
                {
                    forceLoadLicense();
                }
                catch (System.Exception e)
                {
                    int reason = e is LicenseException ? ((LicenseException)e).getReason() : LicenseException.CANNOT_READ;
                    throw new LicenseException(e.Message + ". A license is needed to use " + name, reason);
                }
            }
            if (!isLicenseFound())
            {
                loadLicense();
            }
            reportIfMissingLicenseFeature(feature, name);
        }

        /// <summary>
        /// Starts from the professional bit and ORs in one extra bit for each of three license
        /// entries whose value is exactly "yes"; any other value, including null, leaves that bit
        /// clear.
        /// </summary>
        protected internal override void setLicensedFeatures()
        {
            licensedFeatures = LicenseFeature.PROFESSIONAL_EDITION;
            if ("yes".Equals(getFeature("SAV")))
            {
                licensedFeatures |= LicenseFeature.SCHEMA_VALIDATION;
            }
            if ("yes".Equals(getFeature("SAQ")))
            {
                licensedFeatures |= LicenseFeature.ENTERPRISE_XQUERY;
            }
            if ("yes".Equals(getFeature("SAT")))
            {
                licensedFeatures |= LicenseFeature.ENTERPRISE_XSLT;
            }
        }

        protected internal override bool testFeature(int feature)
        {
            // True when any bit of the requested mask is licensed. With licensedFeatures =
            // PROFESSIONAL_EDITION | SCHEMA_VALIDATION, a test for ENTERPRISE_XSLT gives 0 and
            // returns false.
            return (licensedFeatures & feature) != 0;
        }

        protected internal override void needEnterpriseEdition()
        {
            // Throws on every call, so any path in this class that reaches this hook fails with
            // UnsupportedOperationException.
            throw new UnsupportedOperationException("This operation requires a valid Saxon-EE license file");
        }

        /*@NotNull*/
        public override StyleNodeFactory makeStyleNodeFactory(Compilation compilation)
        {
            // When the compilation has package data, the enterprise node factory is used only if
            // the package's secondary license or the main license grants SCHEMA_VALIDATION;
            // otherwise the base factory is returned. Without package data the enterprise factory
            // is returned and no license check is made here.
            PackageData pd = compilation.getPackageData();
            if (pd != null)
            {
                int localLicenseId = pd.getLocalLicenseId();
                int feature = LicenseFeature.SCHEMA_VALIDATION;
                if (!isFeatureAllowedBySecondaryLicense(localLicenseId, feature))
                {
                    if (!isLicensedFeature(feature))
                    {
                        return base.makeStyleNodeFactory(compilation);
                    }
                }
            }

            return new StyleNodeFactoryEE(this, compilation);
        }

        /*@NotNull*/
        public override StylesheetPackage makeStylesheetPackage()
        {
            // The plain StylesheetPackage is used whenever ENTERPRISE_XSLT is not licensed.
            if (!isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT))
            {
                return new StylesheetPackage(this);
            }
            else
            {
                return new StylesheetPackageEE(this);
            }
        }

        /*@NotNull*/
        public override AccumulatorRegistry makeAccumulatorRegistry()
        {
            // Returns the enterprise registry without any license check.
            return new AccumulatorRegistryEE();
        }

        protected internal override BuiltInFunctionSet makeVendorFunctionSet()
        {
            // Returns null when SCHEMA_VALIDATION is not licensed, so callers have to accept the
            // absence of a vendor function set.
            if (isLicensedFeature(LicenseFeature.SCHEMA_VALIDATION))
            {
                return new VendorFunctionSetEE(this);
            }
            return null;
        }

        /*@NotNull*/
        public override UserFunction newUserFunction(bool memoFunction, FunctionStreamability streamability) {
            // A memo function takes priority: a function that is both memo and classified for
            // streamability still gets MemoFunction.
            if (memoFunction) {
                return new MemoFunction();
            } else if (streamability != FunctionStreamability.UNCLASSIFIED) {
                return new StreamableUserFunction();
            } else {
                return new UserFunction();
            }
        }

        /*@NotNull*/
        public override TypeHierarchy getTypeHierarchy()
        {
            // Created on first call and cached in the inherited field, so every later call returns
            // the same instance.
            if (typeHierarchy == null)
            {
                typeHierarchy = new TypeHierarchyEE(this);
            }
            return typeHierarchy;
        }

        /*@NotNull*/
        public void setSchemaURIResolver(/*@NotNull*/ SchemaURIResolver resolver)
        {
            // The resolver is bound to this configuration before being used; getSchemaURIResolver
            // then returns it instead of the standard one.
            schemaURIResolver = resolver;
            resolver.setConfiguration(this);
        }

        /*@NotNull*/
        public override InvalidityReportGeneratorEE createValidityReporter()
        {
            return new InvalidityReportGeneratorEE(this);
        }

        /*@NotNull*/
        public override PackageLoaderEE makePackageLoader()
        {
            return new PackageLoaderEE(this);
        }

        /*@NotNull*/
        public SchemaCompiler newSchemaCompiler()
        {
            // Each call gives a new compiler set to the configuration's XSD version at that
            // moment.
            SchemaCompiler compiler = new SchemaCompiler(this);
            compiler.setLanguageVersion(xsdVersion);
            return compiler;
        }

        public void setOccurrenceLimits(int minimum, int maximum)
        {
            // Both bounds are validated together: (1,2) is accepted, (0,5) fails because minimum
            // is below 1, and (5,5) fails because minimum is not below maximum. A new array is
            // installed rather than the old one being changed.
            if (minimum < 1 || minimum >= maximum)
            {
                throw new IllegalArgumentException("Invalid occurrence limits: min<1 or max<min");
            }
            occurrenceLimits = new int[] { minimum, maximum };
        }

        public int[] getOccurrenceLimits()
        {
            // Returns the stored array itself, not a copy.
            return occurrenceLimits;
        }

        /*@NotNull*/
        public SchemaURIResolver getSchemaURIResolver()
        {
            SchemaURIResolver r = schemaURIResolver;
            // We always return a non-null value
            if (r == null)
            {
                r = standardSchemaResolver;
            }
            return r;
        }

        /*@Nullable*/
        public override string readSchema(
                PipelineConfiguration pipe, string baseURI, string schemaLocation, string expected)
        {
            // Runs under a lock on superSchema so concurrent loads of the same namespace are
            // serialized. A schema is compiled only when its namespace was never requested, or was
            // already imported and MULTIPLE_SCHEMA_IMPORTS is on; a pre-examined or sealed
            // namespace returns the expected namespace without reading anything.
            lock (superSchema)
            {
                int status = getNamespaceStatus(expected);
                if (status == SCHEMA_NOT_REQUESTED ||
                        (status == SCHEMA_IMPORTED && getConfigurationProperty(Feature<bool>.MULTIPLE_SCHEMA_IMPORTS)))
                {
                    SchemaCompiler compiler = newSchemaCompiler();
                    // The pipeline's error reporter, when present, replaces the compiler's own so
                    // schema errors go to the same place as other pipeline errors.
                    if (pipe.getErrorReporter() != null)
                    {
                        compiler.setErrorReporter(pipe.getErrorReporter());
                    }
                    string ns = compiler.readSchema(pipe, baseURI, schemaLocation, expected);
                    // The automata are built and then checked straight after reading, before the
                    // namespace reported by the compiler is returned.
                    compiler.makeAllAutomata();
                    compiler.checkAllAutomata();
                    return ns;
                }
                else
                {
                    // already available in this configuration
                    return expected;
                }
            }
        }

        public override void readMultipleSchemas(PipelineConfiguration pipe, string baseURI,
                                                  IList<string> schemaLocations, string expected)  /*@Nullable*/  {
            // Uses a fresh compiler for all the locations at once; unlike readSchema it takes no
            // lock and does not consult the namespace status.
            SchemaCompiler compiler = newSchemaCompiler();
            compiler.readMultipleSchemas(pipe, baseURI, schemaLocations, expected);
        }

        public override string readInlineSchema(/*@NotNull*/ NodeInfo root, string expected, /*@Nullable*/ ErrorReporter errorReporter)  /*@Nullable*/  {
            // Reads a schema embedded in an existing tree using a fresh compiler and the supplied
            // reporter, which may be null.
            SchemaCompiler compiler = newSchemaCompiler();
            return compiler.readInlineSchema(root, expected, errorReporter);
        }

        public override void addSchemaSource(Source schemaSource, ErrorReporter errorReporter) {
            // Convenience form that supplies a fresh compiler for the three-argument overload.
            addSchemaSource(schemaSource, errorReporter, newSchemaCompiler());
        }

        /// <summary>
        /// The pipeline gets the supplied reporter or a new one and is marked as XML Schema host
        /// language. A document already in compiled form is imported through importComponents,
        /// whose XPathException is wrapped in SchemaException; a source document is validated by
        /// the compiler and its target namespace marked SCHEMA_IMPORTED. Unchecked XPath errors
        /// raised while reading are unwrapped so callers only see SchemaException.
        /// </summary>
        public /*@NotNull*/ void addSchemaSource(Source schemaSource, ErrorReporter errorReporter, SchemaCompiler compiler)
            {
            try {
                if (errorReporter != null) {
                    compiler.setErrorReporter(errorReporter);
                }
                PipelineConfiguration pipe = makePipelineConfiguration();
                pipe.setErrorReporter(errorReporter == null ? makeErrorReporter() : errorReporter);
                pipe.setHostLanguage(Saxon.Api.HostLanguage.XML_SCHEMA);
                SchemaDocument sdoc = SchemaReader.read(schemaSource, compiler, pipe, null);
                if (sdoc.isCompiledSchemaDocument()) {
                    try {
                        importComponents(sdoc.getDocument().getRootNode().asActiveSource());
                    } catch (XPathException err) {
                        throw new SchemaException(err);
                    }
                } else {
                    compiler.validate(sdoc);
                    setNamespaceStatus(sdoc.getTargetNamespace(), SCHEMA_IMPORTED);
                }
            } catch (UncheckedXPathException err) {
                XPathException xe = err.getXPathException();
                if (xe is SchemaException) {
                    throw (SchemaException) xe;
                } else {
                    throw new SchemaException(xe);
                }
            }
        }

        /**
         * Add a schema (given as a PreparedSchema object) to this configuration
         * @param pschema the schema to be added
         */
        public void addSchema(/*@NotNull*/ PreparedSchema pschema)
        {
            // Holds the configuration lock for the license check, the namespace marking and the
            // copy, so readers of namespaceStatus never see a namespace marked imported while its
            // components are half copied.
            lock (this)
            {
                checkLicensedFeature(LicenseFeature.SCHEMA_VALIDATION, "schema processing", pschema.getLocalLicenseId());
                // Adding superSchema to itself would copy it onto itself, so it returns at once.
                if (pschema == superSchema)
                {
                    // already added
                    return;
                }
                // A single-namespace schema reports one target namespace; any other schema may
                // contribute several, and each is marked imported.
                if (pschema is SingleNamespaceSchema)
                {
                    string targetNamespace = ((SingleNamespaceSchema)pschema).getTargetNamespace();
                    setNamespaceStatus(targetNamespace, SCHEMA_IMPORTED);
                }
                else
                {
                    foreach (string targetNamespace in pschema.getTargetNamespaces())
                    {
                        setNamespaceStatus(targetNamespace, SCHEMA_IMPORTED);
                    }
                }
                pschema.copyTo(superSchema, newSchemaCompiler());
                // The superSchema takes the local license id of the schema added most recently.
                superSchema.setLocalLicenseId(pschema.getLocalLicenseId());
            }
        }

        /// <summary>
        /// Marks a namespace as pre-examined without loading anything. readSchema then skips it,
        /// while isSchemaAvailable already reports it as available.
        /// </summary>
        public void addSurrogateSchema(string @namespace)
        {
            lock (this)
            {
                checkLicensedFeature(LicenseFeature.SCHEMA_VALIDATION, "schema processing", -1);
                setNamespaceStatus(@namespace, PRE_EXAMINED);
            }
        }

        /**
         * Add a built-in namespace as a schema if it is not currently loaded
         *
         * @param namespace The namespace URI of the schema to be added
         */
        /*@Nullable*/
        public override void addSchemaForBuiltInNamespace(string @namespace)
        {
            // Any recorded status, including pre-examined or sealed, means nothing is loaded. Only
            // the XML, XSI and XPath functions namespaces are known; any other namespace raises
            // IllegalArgumentException with the namespace as its message.
            if (getNamespaceStatus(@namespace) != SCHEMA_NOT_REQUESTED)
            {
                return;
            }
            switch (@namespace)
            {
                case "http://www.w3.org/XML/1998/namespace":
                    addSchemaForXmlNamespace();
                    break;
                case "http://www.w3.org/2001/XMLSchema-instance":
                    addSchemaForXsiNamespace();
                    break;
                case "http://www.w3.org/2005/xpath-functions":
                    Stream source = Version.platform.locateResource("xpath-functions.scm", new List<string>());
                    // When timing is enabled, the load of this resource-based schema is logged.
                    if (isTiming())
                    {
                        getLogger().info("Loading schema from resources for: " + @namespace);
                    }
                    try
                    {
                        // The functions schema is read like any user schema source; a
                        // SchemaException here is turned into IllegalStateException, because the
                        // schema ships with the library.
                        addSchemaSource(new StreamSource(source), makeErrorReporter());
                    }
                    catch (SchemaException)
                    {
                        throw new IllegalStateException("Failed to load internal copy of xpath-functions.scm");
                    }
                    break;
                default:
                    throw new IllegalArgumentException(@namespace);
            }
        }

        /// <summary>
        /// The status is checked again inside the lock, so two threads asking for the XML namespace
        /// load it only once. The built-in schema is expected to build, so a SchemaException
        /// becomes an AssertionError.
        /// </summary>
        private void addSchemaForXmlNamespace()
        {
            lock (this)
            {
                if (getNamespaceStatus(NamespaceConstant.XML) == SCHEMA_NOT_REQUESTED)
                {
                    try
                    {
                        addSchema(XMLNamespaceSchema.buildSchema(this));
                    }
                    catch (SchemaException err)
                    {
                        throw new AssertionError(err);
                    }
                    setNamespaceStatus(NamespaceConstant.XML, SCHEMA_IMPORTED);
                }
            }
        }

        /// <summary>
        /// Same double-checked loading as for the XML namespace, applied to the schema-instance
        /// namespace.
        /// </summary>
        private void addSchemaForXsiNamespace()
        {
            lock (this)
            {
                if (getNamespaceStatus(NamespaceConstant.SCHEMA_INSTANCE) == SCHEMA_NOT_REQUESTED)
                {
                    try
                    {
                        addSchema(XSINamespaceSchema.buildSchema(this));
                    }
                    catch (SchemaException err)
                    {
                        throw new AssertionError(err);
                    }
                    setNamespaceStatus(NamespaceConstant.SCHEMA_INSTANCE, SCHEMA_IMPORTED);
                }
            }
        }

        // The values of the namespaceStatus map are quite complex. The possible actual values are
        //    SCHEMA_NOT_REQUESTED - no action has ever been taken to require or preload this schema
        //    SCHEMA_IMPORTED - the schema components have actually been loaded
        //    PRE_EXAMINED - the schema has not yet been loaded, but we have examined the raw XML
        //        input and found embedded components to be loaded later
        //    SEALED_NAMESPACE - the namespace has been sealed against further additions

        public int getNamespaceStatus(string @namespace)
        {
            // An unknown namespace yields SCHEMA_NOT_REQUESTED through the default value rather
            // than a missing entry.
            lock (this)
            {
                return namespaceStatus.GetOrDefault(@namespace, SCHEMA_NOT_REQUESTED);
            }
        }

        /// <summary>
        /// Storing SCHEMA_NOT_REQUESTED deletes the key, so the map never contains that value and
        /// its key set holds only namespaces with some other status.
        /// </summary>
        public void setNamespaceStatus(string @namespace, int status)
        {
            lock (this)
            {
                if (status == SCHEMA_NOT_REQUESTED)
                {
                    namespaceStatus.Remove(@namespace);
                }
                else
                {
                    namespaceStatus.Put(@namespace, status);
                }
            }
        }

        public override bool isSchemaAvailable(string targetNamespace)
        {
            // True for any recorded status, so pre-examined and sealed namespaces also count as
            // available.
            return getNamespaceStatus(targetNamespace) != SCHEMA_NOT_REQUESTED;
        }

        /// <summary>
        /// Only the status entry is removed; components already copied into superSchema stay there.
        /// </summary>
        public void removeSchema(string @namespace)
        {
            lock (this)
            {
                namespaceStatus.Remove(@namespace);
            }
        }

        /*@NotNull*/
        public override ISet<string> getImportedNamespaces()
        {
            lock (this)
            {
                // The key set includes pre-examined and sealed namespaces, not only those whose
                // components were imported.
                return namespaceStatus.KeySet();
            }
        }

        /*@NotNull*/
        public PreparedSchema getSuperSchema()
        {
            return superSchema;
        }

        public override void sealNamespace(string @namespace)
        {
            // The anonymous namespace is never sealed. For any other namespace, sealing replaces
            // the previous status, including SCHEMA_IMPORTED, and readSchema will no longer
            // compile schemas for it.
            if (!@namespace.Equals(NamespaceConstant.ANONYMOUS))
            {
                setNamespaceStatus(@namespace, SEALED_NAMESPACE);
            }
        }

        public bool isSealedNamespace(string @namespace)
        {
            return getNamespaceStatus(@namespace) == SEALED_NAMESPACE;
        }

        /*@NotNull*/
        public override ICollection<GlobalParam> getDeclaredSchemaParameters()
        {
            // Global parameters come from the merged superSchema, so they cover every schema added
            // so far.
            return getSuperSchema().getGlobalParams();
        }

        /*@NotNull*/
        public override IEnumerable<SchemaType> getExtensionsOfType(/*@NotNull*/ SchemaType type)
        {
            // User-defined types keep their own list of extensions; built-in types are looked up
            // in superSchema by fingerprint.
            if (type is UserDefinedType)
            {
                return ((UserDefinedType)type).getExtensionTypes();
            }
            return getSuperSchema().getExtensionsOfBuiltInType(type.getFingerprint());
        }

        /*@Nullable*/
        public override void importComponents(Source source)
        {
            // Loads a serialized schema model and hands it to addSchema, which checks the license,
            // marks namespaces and copies components into superSchema. A SchemaException becomes
            // XPathException, which addSchemaSource wraps again as SchemaException.
            try
            {
                SchemaModelLoader loader = new SchemaModelLoader(this);
                PreparedSchema ps = loader.load(source);
                addSchema(ps);
                ps.copyTo(superSchema, newSchemaCompiler());
                foreach (string uri in ps.getTargetNamespaces())
                {
                    setNamespaceStatus(uri, SCHEMA_IMPORTED);
                }
            }
            catch (SchemaException sx)
            {
                throw new XPathException(sx);
            }
        }

        public override void exportComponents(/*@NotNull*/ Receiver @out)
        {
            // Writes the schema components held by this configuration to the given receiver.
            SchemaModelSerializer serializer = new SchemaModelSerializer(this, @out);
            serializer.serialize();
        }

        public override void clearSchemaCache()
        {
            // Replaces both structures rather than emptying them; objects already holding the
            // previous superSchema keep the old components.
            superSchema = new PreparedSchema(this);
            namespaceStatus = new Dictionary<string, int>();
        }

        /*@Nullable*/
        public override SchemaDeclaration getElementDeclaration(int fingerprint)
        {
            // This and the following three lookups go to superSchema and return null when no
            // declaration matches.
            return superSchema.getElementDecl(fingerprint);
        }

        /*@Nullable*/
        public override SchemaDeclaration getElementDeclaration(StructuredQName qName)
        {
            return superSchema.getElementDecl(qName);
        }

        /*@Nullable*/
        public override SchemaDeclaration getAttributeDeclaration(int fingerprint)
        {
            return superSchema.getAttributeDecl(fingerprint);
        }

        /*@Nullable*/
        public override SchemaDeclaration getAttributeDeclaration(StructuredQName attributeName)
        {
            return superSchema.getAttributeDecl(attributeName);
        }

        /*@Nullable*/
        public override SchemaType getSchemaType(/*@NotNull*/ StructuredQName name)
        {
            // Names in the XML Schema namespace are first tried as built-in types by local name;
            // when that gives null, the lookup falls through to superSchema like any other name.
            if (name.hasURI(NamespaceConstant.SCHEMA))
            {
                SchemaType t = BuiltInType.getSchemaTypeByLocalName(name.getLocalPart());
                if (t != null)
                {
                    return t;
                }
            }
            return superSchema.getType(name);
        }

        /*@NotNull*/
        public override UserUnionType makeUserUnionType(IList<AtomicType> memberTypes) {
            // One type reference is made per member, by fingerprint. The name joins the members'
            // names with "-": members whose getName values are "A" and "B" yield the local name
            // "A-B" in the anonymous namespace with prefix "anon". The fingerprint comes from the
            // name pool, so the same member list in the same order yields the same name.
            IList<TypeReference> refs = new List<TypeReference>(memberTypes.Count);
            foreach (AtomicType t in memberTypes) {
                TypeReference tr = new TypeReference(t.getFingerprint(), this, Loc.NONE);
                refs.Add(tr);
            }
            UserUnionType uut = new UserUnionType(this);
            StringBuilder sb = new StringBuilder(256);
            string sep = "";
            foreach (AtomicType t in memberTypes) {
                sb.append(sep);
                sep = "-";
                sb.append(t.getName());
            }
            StructuredQName qName = new StructuredQName("anon", NamespaceConstant.ANONYMOUS, sb.ToString());
            uut.setTypeName(qName, getNamePool().allocateFingerprint(qName.getURI(), qName.getLocalPart()));
            uut.setMemberTypeReferences(refs);
            return uut;
        }

        /**
         * Determine whether a notation has been declared in the configuration
         *
         * @param uri   The namespace URI of the notation
         * @param local The local name of the notation
         * @return true if the notation has been declared in the configuration
         */
        public override bool isDeclaredNotation(string uri, string local)
        {
            // Notations are looked up in superSchema with an empty prefix, since only URI and
            // local name matter for the match.
            return superSchema.getNotation(new StructuredQName("", uri, local)) != null;
        }

        /**
         * Check that a type is validly derived from a given type. Simple types are checked
         * for derivation errors; complex types are checked by the complex type derivation rules.
         *
         * @param derived        the derived type
         * @param base         the base type; the algorithm tests whether the derived type
         *                     is validly derived from this type.
         * @param block        The derivations that are not permitted, as a bit-significant
         *                     value
         *                           @throws net.sf.saxon.type.SchemaException
         *                                if the derived type is not validly derived from the given type
         */

        public override void checkTypeDerivationIsOK(SchemaType derived, SchemaType @base, int block)
        {
            // For simple types a null error string means the derivation is allowed; for complex
            // types checkTypeDerivation throws by itself when it fails.
            if (derived.isSimpleType())
            {
                string err = UserSimpleType.isTypeDerivationOK((SimpleType)derived, @base, block);
                if (err != null)
                {
                    throw new SchemaException(err);
                }
            }
            else
            {
                UserComplexType.checkTypeDerivation((ComplexType)derived, @base, block);
            }
        }

        /// <summary>
        /// Nothing is prepared here; validation reporting is set up per validator through
        /// allocateInvalidityHandler.
        /// </summary>
        public override void prepareValidationReporting(XPathContext context, ParseOptions options) {}

        /// <summary>
        /// STRICT, LAX or a supplied top-level type builds the full chain; SKIP returns a
        /// SkipValidator with its own context; any other mode passes the receiver back unchanged.
        /// </summary>
        public override Receiver getDocumentValidator(
                Receiver receiver, string systemId, ParseOptions validationOptions, Location initiatingLocation) {
            int validation = validationOptions.getSchemaValidationMode();
            SpaceStrippingRule stripper = validationOptions.getSpaceStrippingRule();
            SchemaType type = validationOptions.getTopLevelType();
            StructuredQName elemName = validationOptions.getTopLevelElement();
            ValidationParams @params = validationOptions.getValidationParams();

            if (validation == Validation.STRICT || validation == Validation.LAX || type != null) {
                PipelineConfiguration pipe = receiver.getPipelineConfiguration();
                Receiver stripperTarget = receiver;
                // Without a rule in the options the configuration's default rule is used; only the
                // ignorable-whitespace rule inserts a stripper on this path.
                if (stripper == null) {
                    stripper = getParseOptions().getSpaceStrippingRule();
                }
                if (stripper == IgnorableSpaceStrippingRule.getInstance()) {
                    stripperTarget = stripper.makeStripper(stripperTarget);
                }
                ValidationContext vc = new ValidationContext(getConversionRules());
                vc.setInitiatingLocation(initiatingLocation);
                vc.setErrorLimit(validationOptions.getValidationErrorLimit());
                // When the pipeline lacks a controller, a new schema-aware one is attached,
                // because the validation context reports through the controller.
                if (pipe.getController() == null) {
                    // controller is used to report validation errors
                    pipe.setController(new Controller(this));
                    pipe.getController().getExecutable().setSchemaAware(true);
                }
                vc.setController(pipe.getController());
                vc.setValidationParams(@params);

                // With entity-reference checking on, an EntityValidator sits in front of the
                // stripper and everything downstream of it.
                if (validationOptions.isCheckEntityReferences()) {
                    EntityValidator ev = new EntityValidator(stripperTarget);
                    ev.setValidationContext(vc);
                    stripperTarget = ev;
                }

                // Must follow vc.setController, because when neither an invalidity handler nor an
                // error reporter is in the options, the handler falls back to the controller's
                // reporter.
                allocateInvalidityHandler(validationOptions, vc);

                // Chain together an IDValidator and an IDRefChecker
                IdValidator ider = new IdValidator(stripperTarget);
                ider.setValidationContext(vc);
                ConstraintChecker checker = new ConstraintChecker(pipe);
                checker.setValidationContext(vc);
                stripperTarget = new TeeOutputter(ider, checker);
                stripperTarget = allocateAssertionTreeBuilder(stripperTarget, pipe, vc);

                ValidationStack valid = new ValidationStack(stripperTarget, validation, type);
                valid.setPipelineConfiguration(pipe);
                valid.setValidationContext(vc);
                vc.setConstraintChecker(checker);
                if (elemName != null) {
                    valid.setTopLevelElement(
                            new FingerprintedQName(elemName.getPrefix(), elemName.getURI(), elemName.getLocalPart()));
                }
                HostLanguage hostLanguage = pipe.getHostLanguage();
                // A supplied type takes priority when choosing the XSLT error code; otherwise
                // STRICT and LAX get different codes. XML Schema hosts clear the code, and other
                // host languages leave the context's default.
                if (hostLanguage == HostLanguage.XSLT) {
                    if (type != null) {
                        vc.setErrorCode("XTTE1540");
                    } else if (validation == Validation.STRICT) {
                        vc.setErrorCode("XTTE1510");
                    } else {
                        vc.setErrorCode("XTTE1515");
                    }
                } else if (hostLanguage == HostLanguage.XQUERY) {
                    vc.setErrorCode("XQDY0027");
                } else if (hostLanguage == HostLanguage.XML_SCHEMA) {
                    vc.setErrorCode(null);
                }

                XSIAttributeHandler xsiHandler = new XSIAttributeHandler(valid);
                xsiHandler.setSystemId(systemId);
                AttributeInheritor attInheritor = new AttributeInheritor(xsiHandler);
                vc.setAttributeInheritor(attInheritor);
                xsiHandler.setValidationContext(vc);

                PathMaintainer pathM = new PathMaintainer(attInheritor);
                // Registered on the pipeline under this string key so other components in the
                // pipeline can find it.
                pipe.setComponent("net.sf.saxon.event.PathMaintainer", pathM);

                // The outermost receiver, with an error code chosen by whether the host is XSLT.
                DocumentValidator dv = new DocumentValidator(pathM,
                        hostLanguage == HostLanguage.XSLT ? "XTTE1550" : "XQDY0061");

                // Each element copied through the pipeline is reported to the copier, which
                // carries the given system id.
                LocationCopier copier = new LocationCopier(true, systemId);
                pipe.setCopyInformee((element) => {
                    return copier.notifyElementNode(element);
                });

                // Started only once the whole chain is built, so every component already holds the
                // context.
                vc.startValidation(systemId);

                return dv;
            } else if (validation == Validation.SKIP) {
                SkipValidator sv = new SkipValidator(receiver);
                ValidationContext dvc = new ValidationContext(getConversionRules());
                sv.setValidationContext(dvc);
                sv.setSystemId(systemId);
                return sv;
            } else {
                return receiver;
            }
        }

        /// <summary>
        /// Handler priority: the one in the options; otherwise a wrapper around the options' error
        /// reporter; otherwise the controller's reporter; otherwise a new reporter from the
        /// configuration.
        /// </summary>
        private void allocateInvalidityHandler(ParseOptions validationOptions, ValidationContext vc)
        {
            if (validationOptions.getInvalidityHandler() == null) {
                ErrorReporter reporter = validationOptions.getErrorReporter();
                if (reporter == null) {
                    Controller controller = vc.getController();
                    if (controller != null) {
                        reporter = controller.getErrorReporter();
                    } else {
                        reporter = makeErrorReporter();
                    }
                }
                vc.setInvalidityHandler(new InvalidityHandlerWrappingErrorReporter(reporter));
            } else {
                vc.setInvalidityHandler(validationOptions.getInvalidityHandler());
            }
        }

        public override Receiver getElementValidator(
                /*@NotNull*/ Receiver receiver, ParseOptions options, /*@Nullable*/ Location location) {
            int validation = options.getSchemaValidationMode();
            SchemaType type = options.getTopLevelType();
            StructuredQName elemName = options.getTopLevelElement();

            // SKIP only inserts a SkipValidator when the destination uses type annotations;
            // otherwise the receiver is returned as is.
            if (validation == Validation.SKIP) {
                if (receiver.usesTypeAnnotations()) {
                    return new SkipValidator(receiver);
                } else {
                    return receiver;
                }
            }

            Receiver validator = receiver;

            PipelineConfiguration pipe = receiver.getPipelineConfiguration();
            // This sets the recovery flag on the shared pipeline, so it stays in force for later
            // stages that use the same pipeline.
            pipe.setRecoverFromValidationErrors(
                    isValidationWarnings() ||
                            options.isContinueAfterValidationErrors());

            // The chain built here, from the front, is AttributeInheritor, XSIAttributeHandler,
            // ValidationStack, the optional assertion builder, then a tee to the receiver and the
            // ConstraintChecker; unlike document validation there is no IdValidator or stripper.
            ValidationContext vc = new ValidationContext(getConversionRules());
            vc.setErrorLimit(options.getValidationErrorLimit());
            vc.setController(pipe.getController());
            vc.setValidationParams(options.getValidationParams());
            vc.setInitiatingLocation(location);
            allocateInvalidityHandler(options, vc);
            ConstraintChecker checker = new ConstraintChecker(pipe);
            checker.setValidationContext(vc);
            validator = new TeeOutputter(validator, checker);
            vc.setConstraintChecker(checker);
            validator = allocateAssertionTreeBuilder(validator, pipe, vc);

            ContentValidator gcv = null;
            // BY_TYPE builds a validator straight from the supplied type; build problems are
            // collected into the list and the first one is thrown.
            if (validation == Validation.BY_TYPE) {
                IList<ValidationFailure> errors = new List<ValidationFailure>(1);
                gcv = ContentValidator.makeValidatorForType(null, type, pipe, validator, errors);
                if (errors.Count != 0) {
                    throw errors[0].makeException();
                }
                gcv.setContainingElement(options.getTopLevelElement(), location);
                gcv.setValidationContext(vc);
            } else if (validation != Validation.PRESERVE) {
                if (elemName == null) {
                    throw new IllegalArgumentException(
                            "When validating an element, either a type or an element name must be supplied");
                }
                ElementDecl decl = (ElementDecl) getElementDeclaration(elemName);
                // An element with type alternatives gets no initial validator here, so its content
                // is validated once the alternatives can be decided; a missing declaration still
                // goes to makeValidator with null.
                if (decl == null || !decl.hasTypeAlternatives()) {
                    // if the element is subject to conditional type assignment, we will do
                    // the validation at the end.
                    IList<ValidationFailure> errors = new List<ValidationFailure>(1);
                    gcv = ContentValidator.makeValidator(
                            decl, elemName, location, vc, type, validation, pipe, validator, errors);
                    if (errors.Count != 0) {
                        throw errors[0].makeException();
                    }
                }
            }

            ValidationStack valid = new ValidationStack(validator, Validation.LAX, null);
            // root ValidationStack is LAX so it won't insist on an element declaration; this allows the
            // fragment to be the result of an XSLT or XQuery transformation.
            valid.setValidationContext(vc);
            valid.setPipelineConfiguration(pipe);
            HostLanguage hostLanguage = pipe.getHostLanguage();
            if (hostLanguage == HostLanguage.XSLT) {
                // validation failure messages are dynamic errors and therefore come
                // with a specific error code
                if (validation == Validation.BY_TYPE) {
                    vc.setErrorCode("XTTE1540");
                } else if (validation == Validation.STRICT) {
                    vc.setErrorCode("XTTE1510");
                } else {
                    vc.setErrorCode("XTTE1515");
                }
            } else if (hostLanguage == HostLanguage.XQUERY) {
                vc.setErrorCode("XQDY0027");
            } else if (hostLanguage == HostLanguage.XML_SCHEMA) {
                vc.setErrorCode(null);
            }
            // Without an initial validator the LAX stack picks validators from declarations as
            // elements arrive.
            if (gcv != null) {
                valid.setInitialValidator(gcv);
            }

            XSIAttributeHandler xsiHandler = new XSIAttributeHandler(valid);
            AttributeInheritor attInheritor = new AttributeInheritor(xsiHandler);
            vc.setAttributeInheritor(attInheritor);
            xsiHandler.setValidationContext(vc);
            validator = attInheritor;

            // The system id is taken from the location when one is given, otherwise null.
            vc.startValidation(location == null ? null : location.getSystemId());

            return validator;
        }

        /**
         * Create a builder of assertion trees if XSD 1.1 is in use
         * @param destination the receiver to which events will be passed
         * @param pipe the pipe configuration
         * @param vc the validation context
         * @return either the supplied receiver, or a receiver that will copy from the
         * supplied receiver but also build XDM trees for use in XSD Assertions.
         */

        /*@Nullable*/
        private Receiver allocateAssertionTreeBuilder(Receiver destination, PipelineConfiguration pipe, ValidationContext vc) {
            // Only XSD 1.1 adds the tree builder; it is placed in front of the destination,
            // registered on the context and on the pipeline under a string key, and becomes the
            // new head of the chain.
            if (xsdVersion == Configuration.XSD11) {
                bool showComments = getBooleanProperty(Feature<bool>.ASSERTIONS_CAN_SEE_COMMENTS);
                AssertionTreeBuilder atb = new AssertionTreeBuilder(destination, showComments);
                atb.setPipelineConfiguration(pipe);
                vc.setAssertionTreeBuilder(atb);
                pipe.setComponent("com.weldelia.ee.validate.AssertionTreeBuilder", atb);
                destination = atb;
            }
            return destination;
        }

        /*@NotNull*/
        public override SimpleType validateAttribute(
                /*@NotNull*/ StructuredQName nodeName, /*@NotNull*/ UnicodeString value, int validation) {
            // Without a license the value is returned as untypedAtomic and no validation takes
            // place.
            if (isLicenseNotFound()) {
                return BuiltInAtomicType.UNTYPED_ATOMIC;
            }
            AttributeDecl decl = (AttributeDecl)getAttributeDeclaration(nodeName);

            // With no global declaration, STRICT raises XTTE1512; any other mode accepts the value
            // as untypedAtomic.
            if (decl == null) {
                if (validation == Validation.STRICT) {
                    ValidationFailure err = new ValidationFailure("No global attribute declaration found for attribute " + nodeName.getDisplayName());
                    err.setErrorCode("XTTE1512");
                    throw err.makeException();
                } else {
                    return BuiltInAtomicType.UNTYPED_ATOMIC;
                }
            }
            SimpleType simpleType = decl.getSimpleType();
            // A namespace-sensitive type cannot be checked without a parent element to resolve
            // prefixes, so it is refused; the content check below uses a dummy resolver for the
            // same reason.
            if (simpleType.isNamespaceSensitive()) {
                ValidationFailure failure = new ValidationFailure("Cannot create a parentless attribute whose type is namespace-sensitive (such as xs:QName)");
                failure.setSchemaType(simpleType);
                failure.setErrorCode("XTTE1545");
                throw failure.makeException();
            }
            ValidationFailure err2 = simpleType.validateContent(
                    value, DummyNamespaceResolver.getInstance(), getConversionRules());
            if (err2 != null) {
                err2.setSchemaType(simpleType);
                // The error code follows the mode: STRICT gets one code, all other modes the
                // other.
                err2.setErrorCode(validation == Validation.STRICT ? "XTTE1510" : "XTTE1515");
                throw err2.makeException();
            }
            return simpleType;
        }

        /*@NotNull*/
        public override Receiver getAnnotationStripper(/*@NotNull*/ Receiver destination)
        {
            // Annotation stripping reuses SkipValidator wrapped around the destination.
            return new SkipValidator(destination);
        }

        /*@NotNull*/
        public override XPathParser newExpressionParser(
                string language, bool updating, int languageVersion)
        {
            // Updating expressions need ENTERPRISE_XQUERY before any parser is built.
            if (updating && !isLicensedFeature(LicenseFeature.ENTERPRISE_XQUERY))
            {
                // dynamic XQuery Update
                throw new IllegalArgumentException("XQuery Update requires a Saxon-EE license");
            }
            if ("XQ".Equals(language))
            {
                // Versions 10, 30, 31 and 40 are accepted. Max with 31 means 10 and 30 are parsed
                // as 31, while 40 stays 40; any other number raises IllegalArgumentException.
                if (languageVersion == 40 || languageVersion == 31 || languageVersion == 30 || languageVersion == 10)
                {
                    XQueryParser parser = new XQueryParser(System.Math.Max(languageVersion, 31));
                    // The enterprise extension wins over the professional one; with neither
                    // license bit the parser has no extension.
                    if (isLicensedFeature(LicenseFeature.ENTERPRISE_XQUERY))
                    {
                        parser.setParserExtension(new XQueryParserExtensionEE(updating));
                    }
                    else if (isLicensedFeature(LicenseFeature.PROFESSIONAL_EDITION))
                    {
                        parser.setParserExtension(new XQueryParserExtensionPE());
                    }
                    return parser;
                }
                else
                {
                    throw new IllegalArgumentException("Unknown XQuery version " + languageVersion);
                }
            }
            else
            {
                XPathParser p = base.newExpressionParser(language, updating, languageVersion);
                // Non-XQuery parsers of version 30 or higher get the quick parser as accelerator.
                if (languageVersion >= 30)
                {
                    p.setAccelerator(new QuickXPathParser());
                }
                return p;
            }
        }

        /*@NotNull*/
        public override ExpressionPresenter newExpressionExporter(/*@NotNull*/ string target, /*@NotNull*/ Stream destination,
                                                    StylesheetPackage rootPackage) {
            // Export needs ENTERPRISE_XSLT. String == in C# compares values, so target "JS"
            // selects JSON output written as UTF-8 with target version 2; any other target writes
            // to a StreamResult with version 1.
            if (!isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT)) {
                throw new XPathException("Stylesheet export requires a Saxon-EE license");
            }
            ExpressionPresenter presenter = new ExpressionPresenter();
            ExpressionPresenter.ExportOptions options = new ExpressionPresenter.ExportOptions();
            options.rootPackage = rootPackage;
            presenter.setOptions(options);
            if (target == "JS") {
                options.target = "JS";
                options.targetVersion = 2;
                PipelineConfiguration pipe = makePipelineConfiguration();
                JSONEmitter emitter = new JSONEmitter(
                    pipe, new UTF8Writer(destination), new Properties());
                presenter.init(this, new ExpressionPresenterToJson(emitter, pipe), true);
            } else {
                options.target = target;
                options.targetVersion = 1;
                presenter.init(this, new StreamResult(destination), true);
            }
            return presenter;
        }

        public override PendingUpdateList newPendingUpdateList()
        {
            return new PendingUpdateListImpl();
        }

        /*@NotNull*/
        public override SchemaURIResolver makeSchemaURIResolver(/*@NotNull*/ JJ_ResourceResolver resolver)
        {
            // Builds a new standard resolver around the given resource resolver on each call; it
            // is returned, not installed as this configuration's resolver.
            StandardSchemaResolver r = new StandardSchemaResolver(this);
            r.setResourceResolver(resolver);
            return r;
        }

        /*@NotNull*/
        public override FilterFactory makeDocumentProjector(/*@NotNull*/ PathMap.PathMapRoot map)
        {
            // The license is checked once when the factory is made; each use of the factory then
            // wraps the next receiver in a Projector over the same path map.
            checkLicensedFeature(LicenseFeature.ENTERPRISE_XQUERY, "document projection", -1);
            return (next) => new Projector(map, next);
        }

        /*@Nullable*/
        public override FilterFactory makeDocumentProjector(/*@NotNull*/ XQueryExpression exp)
        {

            // Only enterprise query expressions carry path maps. A null root, or one with unknown
            // dependencies, returns null, meaning no projection is applied.
            if (exp is XQueryExpressionEE)
            {
                PathMap.PathMapRoot root = ((XQueryExpressionEE)exp).getPathMap().getContextDocumentRoot();
                if (root != null && !root.hasUnknownDependencies())
                {
                    return makeDocumentProjector(root);
                }
            }
            return null;
        }

        public override Func<SequenceIterator, FocusTrackingIterator> getFocusTrackerFactory(Executable exec, bool multithreaded)
        {
            // The multithreaded tracker is chosen when the caller asks for it, or when
            // multithreading is allowed, the executable creates secondary results and
            // ENTERPRISE_XSLT is licensed; any other case uses the plain tracker.
            if (multithreaded ||
                    (getBooleanProperty(Feature<bool>.ALLOW_MULTITHREADING) && exec.createsSecondaryResult() && isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT)))
            {
                return (iter) => new MultithreadedFocusTrackingIterator(iter);
            }
            else
            {
                return (iter) => new FocusTrackingIterator(iter);
            }
        }

        public void setStreamabilityEnabled(bool enabled)
        {
            streamabilityEnabled = Optional<bool>.of(enabled);
        }

        public override bool isStreamabilityEnabled()
        {
            // The first call without an explicit setting fixes the value from the XSLT or XQuery
            // enterprise license bits and caches it.
            if (!streamabilityEnabled.isPresent())
            {
                streamabilityEnabled = Optional<bool>.of(isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT) || isLicensedFeature(LicenseFeature.ENTERPRISE_XQUERY));
            }
            return streamabilityEnabled.get();
        }

        /*@NotNull*/
        public override Receiver makeStreamingTransformer(
            /*@NotNull*/ Mode mode, ParameterSet ordinaryParams, ParameterSet tunnelParams, Outputter @out, XPathContext context)
        {
            // Events fed to the returned ContentDetector go to the WatchManager; the document-node
            // trigger fires an apply-templates action in the given mode with the given parameters,
            // which writes through a DecomposingFeed to the outputter.
            checkLicensedFeature(LicenseFeature.ENTERPRISE_XSLT, "streaming", -1);

            PipelineConfiguration pipe = context.getController().makePipelineConfiguration();
            AccumulatorRegistryEE reg = (AccumulatorRegistryEE)((PreparedStylesheet)context.getController().getExecutable()).getTopLevelPackage().getAccumulatorRegistry();
            ISet<Accumulator> accumulators = null;
            // The mode's own accumulators are used when it has any; otherwise an empty set is
            // used, and registration only happens when the top-level package has a registry.
            if (mode is ModeEE)
            {
                ISet<Accumulator> accum = ((ModeEE)mode).getAccumulators();
                if (accum != null)
                {
                    accumulators = accum;
                }
            }
            if (accumulators == null)
            {
                accumulators = new HashSet<Accumulator>();
            }

            WatchManager watchManager = new WatchManager(pipe);
            watchManager.setXPathContext(context);
            watchManager.setOutputter(@out);
            if (reg != null)
            {
                AccumulatorRegistryEE.registerSelectedAccumulators(watchManager, accumulators);
            }

            DecomposingFeed nodeFeed = new DecomposingFeed(@out, context);
            ApplyTemplatesAction action = new ApplyTemplatesAction(null, nodeFeed, context);
            action.setMode(mode.getDeclaringComponent());
            action.setWatchManager(watchManager);
            action.setActualParams(ordinaryParams);
            action.setTunnelParams(tunnelParams);

            Watch documentWatch = new Saxon.Eej.ee.stream.watch.Trigger(new NodeTestPattern(NodeKindTest.DOCUMENT), action, context);
            watchManager.addWatch(documentWatch, true);

            return new ContentDetector(watchManager);
        }

        public override Expression makeStreamInstruction(Expression hrefExp, Expression body, bool streaming,
            ParseOptions options, PackageData packageData, Location location, RetainedStaticContext rsc) {
            // The streaming instruction needs both a streaming request and ENTERPRISE_XSLT; any
            // other case gets the non-streaming implementation.
            if (streaming && isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT)) {
                StreamInstr instr = new StreamInstr(hrefExp, body, options);
                instr.setLocation(location);
                instr.setRetainedStaticContext(rsc);
                // Under strict streamability the instruction is checked now and its streamability
                // data cleared afterwards, so later analysis starts fresh.
                if (getBooleanProperty(Feature<bool>.STRICT_STREAMABILITY)) {
                    IList<string> reasons = new List<string>();
                    instr.checkStreamability(reasons, isStreamabilityEnabled(), true);
                    ExpressionTool.clearStreamabilityData(instr);
                }
                // With package data the instruction is prepared for streaming before it is
                // returned.
                if (packageData != null) {
                    return instr.prepareForStreaming(packageData);
                } else {
                    return instr;
                }
            } else {
                // use the non-streaming implementation of the xsl:stream instruction
                return base.makeStreamInstruction(hrefExp, body, streaming, options, packageData, location, rsc);
            }
        }

        /**
         * Check guaranteed streamability rules for a template rule at compile time.
         *
         * @param template the push template to be checked
         * @param body     the static content of the template
         * @throws XPathException if the template rule has streamability rules that cannot
         *                        be guaranteed to be satisfied.
         */

        public override void checkStrictStreamability(XSLTemplate template, Expression body)
        {
            // The context item starts in striding posture; the body passes only if its posture
            // comes out grounded. Otherwise each collected reason is added on its own line to a
            // compile error with code XTSE3430.
            ContextItemStaticInfoEE info = (ContextItemStaticInfoEE)makeContextItemStaticInfo(template.getMatch().getItemType(), false);
            info.setContextPostureStriding();
            IList<string> reasons = new List<string>();
            if (Streamability.getStreamability(body, info, reasons).getPosture() != Posture.GROUNDED)
            {
                StringBuilder sb = new StringBuilder("Template rule is not guaranteed-streamable");
                foreach (string reason in reasons)
                {
                    sb.append("\n  *  ").append(reason);
                }
                template.compileError(sb.ToString(), "XTSE3430");
            }
            ExpressionTool.clearStreamabilityData(body);
        }

        public override bool isStreamedNode(/*@Nullable*/ NodeInfo node)
        {
            // Only FleetingNode instances count as streamed nodes.
            return node is FleetingNode;
        }

        public override OptimizerOptions getOptimizerOptions()
        {
            // Intersecting with the full enterprise set means no option outside that set is ever
            // reported.
            return optimizerOptions.intersect(OptimizerOptions.FULL_EE_OPTIMIZATION);
        }

        /*@Nullable*/
        public override Optimizer obtainOptimizer()
        {
            // Falls back to the base optimizer without SCHEMA_VALIDATION. Otherwise the enterprise
            // optimizer is made once, with the options current at that moment, and reused.
            if (!isLicensedFeature(LicenseFeature.SCHEMA_VALIDATION)) {
                return base.obtainOptimizer();
            }
            if (optimizer == null)
            {
                optimizer = new OptimizerEE(this);
                optimizer.setOptimizerOptions(optimizerOptions.intersect(OptimizerOptions.FULL_EE_OPTIMIZATION));
            }
            return optimizer;
        }

        /*@Nullable*/
        public override Optimizer obtainOptimizer(OptimizerOptions options)
        {
            if (!isLicensedFeature(LicenseFeature.SCHEMA_VALIDATION)) {
                return base.obtainOptimizer(options);
            }
            // Each call makes a new, uncached optimizer limited to the intersection of the given
            // options with the enterprise set.
            OptimizerEE optimizerEE = new OptimizerEE(this);
            optimizerEE.setOptimizerOptions(options.intersect(OptimizerOptions.FULL_EE_OPTIMIZATION));
            return optimizerEE;
        }

        public override bool isGenerateByteCode(HostLanguage hostLanguage)
        {
            // Needs both the flag and the license for the host language; any host other than XSLT
            // is checked against the XQuery bit.
            if (getBooleanProperty(Feature<bool>.GENERATE_BYTE_CODE))
            {
                return isLicensedFeature(hostLanguage == HostLanguage.XSLT ? LicenseFeature.ENTERPRISE_XSLT : LicenseFeature.ENTERPRISE_XQUERY);
            }
            else
            {
                return false;
            }
        }

        public override bool isDeferredByteCode(HostLanguage hostLanguage)
        {
            // A positive threshold means bytecode is deferred: setting the feature to 25 gives
            // deferred generation, while "true" sets 0 and gives immediate generation.
            if (byteCodeThreshold > 0)
            {
                return isLicensedFeature(hostLanguage == HostLanguage.XSLT ? LicenseFeature.ENTERPRISE_XSLT : LicenseFeature.ENTERPRISE_XQUERY);
            }
            return false;
        }

        public override bool isJITEnabled()
        {
            // JIT needs both the optimizer option and the ENTERPRISE_XSLT license.
            return optimizerOptions.isSet(OptimizerOptions.JIT) &&
                      isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT);
        }

        public override XQueryExpression makeXQueryExpression(Expression exp, QueryModule mainModule, bool streaming)
        {
            if (!isLicensedFeature(LicenseFeature.ENTERPRISE_XQUERY))
            {
                return base.makeXQueryExpression(exp, mainModule, streaming);
            }

            // The query's code injector, if any, processes the enterprise expression before it is
            // returned.
            XQueryExpressionEE xqe = new XQueryExpressionEE(exp, mainModule, streaming);
            if (mainModule.getCodeInjector() != null)
            {
                mainModule.getCodeInjector().process(xqe);
            }
            return xqe;
        }

        public override RegularExpression compileRegularExpression(UnicodeString regex, /*@Nullable*/ string flags, string hostLanguage, /*@Nullable*/ IList<string> warnings)
        {
            if (optimizerOptions.isSet(OptimizerOptions.REGEX_CACHE))
            {
                // Host language "XP", flags "i" and pattern "a+" give the key "XPi=a+". In C# a
                // null flags string concatenates as empty, so null and "" share one key.
                regexAttempts++;
                string key = hostLanguage + flags + "=" + regex.ToString();
                RegularExpression compiled = regexCache.Get(key);
                if (compiled == null)
                {
                    compiled = base.compileRegularExpression(regex, flags, hostLanguage, warnings);
                    regexCache.Put(key, compiled);
                    // The size test fires only when the cache holds exactly 1000 entries. Reaching
                    // 1000 distinct expressions in under 5000 lookups, fewer than five per entry,
                    // turns the REGEX_CACHE option off and empties the cache; reaching it after
                    // 6000 lookups keeps it.
                    if (regexCache.Count == 1000 && regexAttempts < 5000)
                    {
                        // it's not being productively used, so let's release the memory
                        optimizerOptions = new OptimizerOptions(optimizerOptions.getOptions() & ~OptimizerOptions.REGEX_CACHE);
                        regexCache.Clear();
                    }
                }
                return compiled;
            }
            else
            {
                return base.compileRegularExpression(regex, flags, hostLanguage, warnings);
            }
        }

        /*@NotNull*/
        public override SlotManager makeSlotManager()
        {
            // With a debugger attached the base slot manager is used; otherwise SCHEMA_VALIDATION
            // decides between the enterprise and plain managers.
            if (getDebugger() != null)
            {
                return base.makeSlotManager();
            }
            bool hasSchema = isLicensedFeature(LicenseFeature.SCHEMA_VALIDATION);
            return hasSchema ? (SlotManager)new SlotManagerEE() : new SlotManager();
        }

        public int getResultDocumentThreadsLimit()
        {
            return resultDocumentThreadsLimit;
        }

        /**
         * Get the factory used for creating mappers that assist with multi-threading.
         *
         * @return the factory used for setting up multithreading data structures.
         */

        /*@NotNull*/
        public MultithreadingFactory getMultithreadingFactory()
        {
            return multithreadingFactory;
        }

        /**
         * Set the factory used for creating mappers that assist with multi-threading.
         *
         * @param factory object used for setting up the multithreading framework
         */

        public void setMultithreadingFactory(MultithreadingFactory factory)
        {
            multithreadingFactory = factory;
        }

        /**
         * Get an iterator that returns (in arbitrary order) the results of applying a given expression
         * to each item in the supplied base sequence, using multiple threads.
         *
         * @param base   the input sequence (items on which the expression should be mapped)
         * @param action the action to be performed for each item in the input sequence to
         *               get an item or items in the output sequence
         * @return an iterator returning items in arbitrary order.
         */
        public override SequenceIterator getMultithreadedItemMappingIterator(SequenceIterator @base, ItemMappingFunction action)
        {
            // Multithreaded mapping needs the SCHEMA_VALIDATION license and ALLOW_MULTITHREADING;
            // otherwise the base class supplies the iterator.
            if (isLicensedFeature(LicenseFeature.SCHEMA_VALIDATION) &&
                    getBooleanProperty(Feature<bool>.ALLOW_MULTITHREADING))
            {
                return multithreadingFactory.makeMultithreadedItemMappingIterator(@base, action);
            }
            return base.getMultithreadedItemMappingIterator(@base, action);
        }

        /*@NotNull*/
        public override Sequence makeClosure(/*@NotNull*/ Expression expression, int @ref, XPathContext context)
        {
            // Values referenced inside filter expressions become searchable values; all other
            // references use the base closure.
            if (@ref == FilterExpression.FILTERED)
            {
                return SearchableValue.makeSearchableValue(expression.iterate(context));
            }
            else
            {
                return base.makeClosure(expression, @ref, context);
            }
        }

        /*@NotNull*/
        public override GroundedValue makeSequenceExtent(Expression expression, int @ref, XPathContext context) {
            // Same choice as makeClosure, but other references are turned into a grounded value at
            // once.
            if (@ref == FilterExpression.FILTERED) {
                return SearchableValue.makeSearchableValue(expression.iterate(context));
            } else {
                return SequenceTool.toGroundedValue(expression.iterate(context));
            }
        }

        public override void declareBuiltInExtensionElementNamespaces()
        {
            try
            {
                // Three extension element namespaces are registered, each with its own factory; a
                // failure becomes IllegalStateException.
                setExtensionElementNamespace("http://saxon.sf.net/", new SaxonElementFactoryEE());
                setExtensionElementNamespace("http://icl.com/saxon", new Saxon6ElementFactory());
                setExtensionElementNamespace("http://weldelia.com/ns/interactiveXSLT", new IXSLElementFactory());
            }
            catch (XPathException e)
            {
                throw new IllegalStateException(e.Message);
            }
        }

        /*@NotNull*/
        public override ContextItemStaticInfo makeContextItemStaticInfo(ItemType itemType, bool maybeUndefined)
        {
            // Either enterprise language license gives the enterprise static info, which also
            // records whether strict streamability is on.
            if (isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT) || isLicensedFeature(LicenseFeature.ENTERPRISE_XQUERY))
            {
                ContextItemStaticInfoEE info = new ContextItemStaticInfoEE(itemType, maybeUndefined);
                info.setStrictStreamabilityRules(getBooleanProperty(Feature<bool>.STRICT_STREAMABILITY));
                return info;
            }
            else
            {
                return base.makeContextItemStaticInfo(itemType, maybeUndefined);
            }
        }

        /*@NotNull*/
        public override ContextItemStaticInfo getDefaultContextItemStaticInfo()
        {
            return ContextItemStaticInfoEE.DEFAULT;
        }

        /*@NotNull*/
        public override SimpleMode makeMode(StructuredQName modeName, CompilerInfo compilerInfo)
        {
            // Modes are enterprise only under ENTERPRISE_XSLT; otherwise the professional mode is
            // used and the compiler info is not passed on.
            if (isLicensedFeature(LicenseFeature.ENTERPRISE_XSLT))
            {
                return new ModeEE(modeName, compilerInfo);
            }
            return new ModePE(modeName);
        }

        /*@NotNull*/
        public override TemplateRuleEE makeTemplateRule()
        {
            return new TemplateRuleEE();
        }

        /*@NotNull*/
        public override XPathContextMajor.ThreadManager makeThreadManager()
        {
            // Returns null when multithreading is not allowed, so callers must handle having no
            // thread manager.
            if (getBooleanProperty(Feature<bool>.ALLOW_MULTITHREADING))
            {
                return multithreadingFactory.makeThreadManager();
            }
            return null;
        }

        /*@NotNull*/
        public override CompilerInfo makeCompilerInfo()
        {
            return base.makeCompilerInfo();
        }

        /// <summary>
        /// Creates enterprise static query contexts tied to the owning configuration.
        /// </summary>
        private class EEStaticQueryContextFactory : StaticQueryContextFactory
        {
            private readonly EnterpriseConfiguration outerInstance;

            public EEStaticQueryContextFactory(EnterpriseConfiguration outerInstance)
            {
                this.outerInstance = outerInstance;
            }

            /// <summary>
            /// The configuration argument is ignored; the context is always built for the outer
            /// configuration.
            /// </summary>
            public override StaticQueryContext newStaticQueryContext(Configuration config, bool copyFromDefault)
            {
                return new StaticQueryContextEE(outerInstance, copyFromDefault);
            }
        }
    }
}
