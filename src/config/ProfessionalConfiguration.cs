using System;
using System.Collections.Generic;
using System.IO;
using Saxon.Ejavax.xml.transform;
using Saxon.Eej.expr;
using Saxon.Eej.functions.extfn;
using Saxon.Eej.functions.registry;
using Saxon.Eej.serialize;
using Saxon.Eej.trans;
using Saxon.Eej.xsltextn;
using Saxon.Eej.xsltextn.style;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.query;
using Saxon.Hej.serialize;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;


namespace Saxon.Eej.config
{

    /// <summary>
    /// A ProfessionalConfiguration allows licensed and unlicensed use of those Saxon features
    /// licensed in Saxon-PE
    /// </summary>

    public class ProfessionalConfiguration : Hej.Configuration
    {


        /// <summary>
        /// This is created lazily by setExtensionBinder. It stays null until the first binder is
        /// registered, and readers must allow for that.
        /// </summary>
        private Dictionary<string, FunctionLibrary> extensionBinders;
        // maps URI schemes used in extension functions to a FunctionSetBinder for that URI scheme

        private readonly Dictionary<System.Type, JavaExternalObjectType> externalObjectTypeCache = new Dictionary<System.Type, JavaExternalObjectType>();
        // cache of external object types: one representative instance for each Java class

        private bool licenseFound = false;
        /// <summary>
        /// This is kept the inverse of licenseFound whenever the licence is resolved. Both can be
        /// false before any licence lookup has been attempted.
        /// </summary>
        private bool licenseNotFound = false;
        /// <summary>
        /// This is replaced wholesale by importLicenseDetails, so several configurations may then
        /// share one verifier and lock on it.
        /// </summary>
        private Verifier verifier;

        /// <summary>
        /// This maps each extension-instruction namespace URI to its element factory. It is created
        /// lazily and stays null until the first registration.
        /// </summary>
        private Dictionary<string, ExtensionElementFactory> xsltExtensionElementNamespaceMap;


        /// <summary>
        /// This is assigned only when the built-in extension library list is first built. Until
        /// then it is null, and it also stays null when feature 8 is not licensed.
        /// </summary>
        protected internal BuiltInFunctionSet vendorFunctionSet;

        /// <summary>
        /// Create a Saxon Configuration
        /// </summary>
        public ProfessionalConfiguration() : base()
        {
            // The verifier must exist before anything below runs, because licence checks made
            // during setup lock on it and call into it.
            verifier = makeVerifier();

            declareBuiltInExtensionElementNamespaces();
            declareBuiltInExtensionFunctions();

            // Object models and the two factories are installed after the base constructor,
            // replacing the defaults it set with this edition's versions.
            Hej.Version.platform.registerAllBuiltInObjectModels(this);
            setSerializerFactory(new SerializerFactoryPE(this));
            setStaticQueryContextFactory(new PEStaticQueryContextFactory(this));
            

            // This leaves xsl:evaluate enabled by default in this configuration.
            internalSetBooleanProperty(22, "http://saxon.sf.net/feature/disableXslEvaluate", false);
        }

        private Verifier makeVerifier() {
            return new Saxon.Impl.Overrides.Verifier();
        }

        protected internal override ConfigurationReader makeConfigurationReader()
        {
            return new Saxon.Eej.config.pe.ConfigurationReaderPE();
        }

        /// <summary>Get a ProfessionalConfiguration, creating it by reflection if PE is on the classpath</summary>
        /// <param name="classLoader">The Java ClassLoader to be used</param>
        /// <param name="className">The name of the class to be instantiated (if null, the default class name is used)</param>
        /// <exception cref="Exception">If the PE configuration class cannot be found</exception>
        /// <returns>the newly creatd Configuration</returns>
        public static Hej.Configuration makeProfessionalConfiguration(Saxon.Ejava.lang.ClassLoader classLoader, string className)
        {
            // A null class name falls back to the default configuration class name.
            if (className == null)
            {
                className = "com.weldelia.config.ProfessionalConfiguration";
            }
            try
            {
                return instantiateConfiguration(className, classLoader);
            }
            catch (Exception e)
            {
                // The exception is wrapped, keeping the message and the cause, so every failure
                // surfaces as a plain Exception.
                throw new Exception(e.Message, e);
            }
        }


        /// <summary>
        /// Get the code identifying the edition.
        /// </summary>
        public override string getEditionCode()
        {
            return "PE";
        }

        /// <summary>
        /// Get the type hierarchy for this configuration, creating it if necessary.
        /// @return a TypeHierarchy object optimized for this configuration.
        /// </summary>
        public override TypeHierarchy getTypeHierarchy()
        {
            // The hierarchy is created lazily on first request and reused afterwards. There is no
            // locking here, so concurrent first calls may each build one.
            if (typeHierarchy == null)
            {
                typeHierarchy = new TypeHierarchy(this);
            }
            return typeHierarchy;
        }



        /// <summary>
        /// Make a PackageLoaderPE
        /// </summary>
        /// <returns></returns>
        public override PackageLoaderPE makePackageLoader()
        {
            return new PackageLoaderPE(this);
        }



        /// <summary>
        /// Set a configuration property. <br />
        /// <p>The property names can be any of these defined in <see cref="Feature{T}"/>.</p>
        /// It is possible to set non-standard properties too, for example using attributes in
        /// the configuration file with names that begin with "http://saxon.sf.net/" (reserved)
        /// or with names prefixed by "java:" or "dotnet:". If you need to define
        /// your own configuration properties that remain usable across Saxon
        /// versions, then it's best to use names starting with "java:", because this
        /// namespace will never be used for Saxon-defined properties.
        /// </summary>
        /// <param name="name">The name of the property, in {namespace}local format &#45; or equivalently, a Clark name</param>
        /// <param name="value">The value of the property, in the appropriate type</param>
        /// <exception cref="Saxon.Ejava.lang.IllegalArgumentException">if the name of the property is not recognized or
        /// if the value is not a valid value for that property
        /// </exception>
        /// 
        public override void setConfigurationProperty(string name, Object value)
        {
            // A string supplied under this property is treated as the text of an OEM licence key.
            // The value must be a string, otherwise the cast throws.
            if (name.Equals("http://weldelia.com/oem-data"))
            {
                supplyLicenseKey(new StringReader((string)value));
            }
            else if (name.Equals(Feature<string>.LICENSE_FILE_LOCATION.name))
            {
                // This locks on the verifier so that a concurrent licence check does not observe
                // the flags halfway through an update. If loadLicense throws, both flags are left
                // unchanged.
                lock (verifier) {
                    verifier.loadLicense((string)value);
                    licenseFound = true;
                    licenseNotFound = false;
                    // The licensed features are recomputed only after the flags show that a
                    // licence is present.
                    setLicensedFeatures();
                }
            }
            else
            {
                base.setConfigurationProperty(name, value);
            }

        }

        public override void setFeature(FeatureData feature, Object value)
        {
            string uri = feature.uri;
            int featureCode = feature.code;
            // This mirrors setConfigurationProperty, but is keyed by feature URI and numeric code
            // rather than by property name.
            if (uri.Equals("http://weldelia.com/oem-data"))
            {
                supplyLicenseKey(new StringReader((string)value));
            }
            else if (featureCode == 37)
            {
                lock (verifier) {
                    verifier.loadLicense((string)value);
                    licenseFound = true;
                    licenseNotFound = false;
                    setLicensedFeatures();
                }
            }
            else
            {
                base.setFeature(feature, value);
            }
        }

        /// <summary>
        /// Supply the license key in the form of a text string supplied in an Reader.
        /// </summary>
        /// <remarks>
        /// The license key can be used to enable licensed features when the license file cannot be read from
        /// the filing system.
        /// This method can only be used to set a license for an OEM edition.
        /// </remarks>
        /// <param name="reader">From the Reader the text of the license key can be read.</param>
        /// 
        public void supplyLicenseKey(TextReader reader)
        {
            // If the key is rejected, the verifier throws before either flag is touched, so the
            // previous licence state stands.
            verifier.supplyLicenseKey(reader);
            licenseFound = true;
            licenseNotFound = false;
            setLicensedFeatures();
        }


        /// <summary>
        /// Force loading of the license: called by bindSaxonExtensionFunction if the license wasn't loaded
        /// when the function was compiled.
        /// </summary>
        /// 
        protected internal void forceLoadLicense()
        {
            verifier.loadLicense(this);
        }

        /// <summary>
        /// Import license details from another configuration.
        /// </summary>
        /// <remarks>
        /// This is done to avoid a need to repeatedly verify the license, for example when compiling several
        /// stylesheet modules in the same configuration, or when importing schema components from multiple
        /// schema documents.
        /// </remarks>
        /// <param name="other">the configuration from which to import the licensing information. Does nothing if the other configuration is not a ProfessionalConfiguration.
        /// </param>
        /// 
        public override void importLicenseDetails(Hej.Configuration other)
        {
            if (other is ProfessionalConfiguration)
            {
                ProfessionalConfiguration pe = (ProfessionalConfiguration)other;
                // The verifier object is shared rather than copied. Later licence loads in either
                // configuration are seen by both, and both lock on the same object.
                verifier = pe.verifier;
                licenseFound = pe.licenseFound;
                licenseNotFound = pe.licenseNotFound;
                setLicensedFeatures();
            }
        }

        /// <summary>
        /// Get the value of a licensable feature (used only by the verifier, so
        /// we can be sure there's a license)
        /// </summary>
        /// <param name="name">the name of the required aspect of the license being checked</param>
        /// <returns>the associated value as a string, perhaps</returns>
        protected internal string getFeature(string name)
        {
            // The verifier loads the primary licence on demand and throws if none is available. So
            // reaching the next line means a licence exists, and the flags can be set to match.
            string result = verifier.getFeature(name, this);
            if (!licenseFound)
            {
                licenseFound = true;
                licenseNotFound = false;
                setLicensedFeatures();
            }
            return result;
        }



        /// <summary>
        /// Check whether a particular optional feature is licensed
        /// </summary>
        /// <param name="feature">the feature to be tested</param>
        /// <param name="name">name of the feature, for use in error messages</param>
        /// <param name="localLicenseId">if the relevant code (query/stylesheet/schema) is compiled
        /// with local licensing, then it is the id of that license, else it is -1</param>
        /// <exception cref="LicenseException">if the feature is not licensed</exception>
        /// 
        public override void checkLicensedFeature(int feature, string name, int localLicenseId)
        {
            // Any feature other than 8 is rejected outright in this edition, before any licence is
            // consulted.
            if (feature != 8)
            {
                throw new LicenseException("Requested feature (" + name + ") requires Saxon-EE, but the current Configuration is an instance of com.weldelia.config.ProfessionalConfiguration", 6);
            }
            // A local licence attached to the compiled module can grant the feature even when
            // there is no primary licence. A value of -1 means no local licence.
            if (localLicenseId >= 0 && isFeatureAllowedBySecondaryLicense(localLicenseId, feature))
            {
                return;
            }
            // Even after an earlier failure, one more load is attempted here. This lets the thrown
            // error carry the real cause, with reason 5 used when the exception is not a
            // LicenseException.
            if (licenseNotFound)
            {
                // This is called only if an actual use of a licensed feature is attempted.
                try
                {
                    loadLicense();
                }
                catch (Exception e)
                {
                    int reason = (e is LicenseException) ?
                        ((LicenseException)e).getReason() : 5;
                    throw new LicenseException(e.Message + ". A license is needed to use " + name, reason);
                }

            }
            // This is the fast path. Once a licence is known, only the feature test runs, without
            // locking.
            if (licenseFound)
            {
                if (!testFeature(feature))
                {
                    throw new LicenseException("Requested feature (" + name + ") requires Saxon-EE, but the current Configuration is an instance of com.weldelia.config.ProfessionalConfiguration", 6);
                }
            }
            else
            {
                // The load below runs under the verifier lock. If it fails it throws, and
                // licenseFound stays false.
                lock (verifier) {
                    // another thread may have loaded the license while we were waiting for the lock
                    loadLicense();       // this will throw the exception if not found
                    licenseFound = true;
                    // A licence that loads but does not cover the feature gives a reason-4 error
                    // that names the serial number.
                    reportIfMissingLicenseFeature(feature, name);
                }
            }
        }


        /// <summary>
        /// Instruct Saxon not to attempt any licensed operations. This option
        /// must be used with Saxon-EE if no licence can be found. Using this option
        /// <b>does not avoid a Java exception</b> if a licensed feature is
        /// invoked unintentionally
        /// </summary>
        ///
        public override void disableLicensing()
        {
            // The verifier is marked unavailable, so any later loadPrimaryLicense throws reason 3
            // instead of searching for a file.
            verifier.disableLicensing();
            licenseNotFound = true;
            licenseFound = false;
        }

        /// <summary>
        /// Determine whether a particular feature is allowed by a secondary license that is local
        /// to a stylesheet, query, or schema. This is called when a licensed feature is used that is not licensed
        /// by the main license. This method is called only when localizedLicenses is true, which means there is
        /// at least one secondary license in the configuration.
        /// </summary>
        /// <param name="localLicenseId">the local license. The method is not called if this is &lt; 0.</param>
        /// <param name="feature">the required feature</param>
        /// <returns>true if the named feature is licensed by the local license</returns>
        /// 
        public override bool isFeatureAllowedBySecondaryLicense(int localLicenseId, int feature)
        {
            return verifier.isFeatureAllowedBySecondaryLicense(localLicenseId, feature);
        }

        /// <summary>
        /// Report an error if the primary license does not support a given feature
        /// </summary>
        /// <param name="feature">the licensed feature</param>
        /// <param name="name">the name of the licensed feature, for use in error messages</param>
        /// 
        protected internal void reportIfMissingLicenseFeature(int feature, string name)
        {
            if (!testFeature(feature))
            {
                // getSerialNumber needs a primary licence, which the callers guarantee by loading
                // one first.
                throw new LicenseException(
                        "A valid license was found (" + verifier.getSerialNumber() +
                                ("), but does not support the requested feature (" + name + ")"),
                        4);
            }
        }

        /// <summary>
        /// Check whether a given feature is licensed by the primary license.
        /// </summary>
        /// <param name="feature">the feature to be tested</param>
        /// <returns>true if the feature is licensed, false if not.</returns>
        /// 
        public override bool isLicensedFeature(int feature)
        {
            // Once absence is recorded, every query answers false without touching the verifier
            // again.
            if (licenseNotFound)
            {
                return false;
            }
            lock (verifier) {
                if (!licenseFound)
                {
                    try
                    {
                        loadLicense();
                    }
                    catch (LicenseException err)
                    {
                        // Only reason 3 ("not found or disabled") is turned into a quiet false and
                        // remembered. Other licence errors, such as expiry or a bad signature,
                        // propagate to the caller.
                        if (err.getReason() == 3)
                        {
                            licenseNotFound = true;
                            return false;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                // This is reached either because the load succeeded or because a licence was
                // already known.
                licenseFound = true;
                return testFeature(feature);
            }
        }

        /// <summary>
        /// Get a license feature. Returns null if the feature is not available.
        /// Available features are: "version", "owner", "user", "issued", "expiry", "serial"
        /// </summary>
        /// <param name="name">the feature to be tested</param>
        /// <returns>the value of the feature, or null if the feature is not present in the license</returns>
        public override string getLicenseFeature(string name)
        {
            return verifier.getFeature(name, this);
        }

        /// <summary>
        /// Load the license.
        /// </summary>
        /// 
        protected internal void loadLicense()
        {
            verifier.loadPrimaryLicense(this);
            // The serializer factory is swapped to the marking one only for evaluation licences,
            // and only when the millisecond clock modulo 100 equals 42. Any one load therefore has
            // about a one-in-a-hundred chance of switching it.
            if (Saxon.Ejava.lang.System.currentTimeMillis() % 100L == 42L && "yes".Equals(verifier.getFeature("Evaluation", this)))
            {
                SerializerFactoryPE sf =new NuisanceSerializerFactory(this, this);
                setSerializerFactory(sf);
            }
            // This runs after every successful load, so subclasses can refresh whatever they
            // derive from the licence.
            setLicensedFeatures();
        }

        /// <summary>
        /// Subclassed in SE
        /// </summary>
        /// 
        protected internal virtual void setLicensedFeatures()
        {
        }

        /// <summary>
        /// Install a local (secondary) license for a code module (stylesheet, query,
        /// or schema). This may well have been included in the code supplied by its original author.
        /// </summary>
        /// <param name="dmk">the contents of the license file as a byte array</param>
        /// <returns>an identifier for the license: a non-negative integer.</returns>
        /// <exception cref="LicenseException">if the license is invalid</exception>
        /// 
        public override int registerLocalLicense(string dmk)
        {
            // The returned id is the key later passed as localLicenseId. It is non-negative.
            return verifier.registerSecondaryLicense(dmk);

        }

        /// <summary>
        /// Test whether a feature is licensed.
        /// </summary>
        /// <param name="feature">the feature in question</param>
        /// <returns>true if the requested feature is available</returns>
        /// 
        protected internal virtual bool testFeature(int feature)
        {
            // Only feature 8 is available in this edition; subclasses widen this.
            return feature == 8;
        }

        ///<summary>
        /// Ask whether the license was not found
        /// 
        /// @return true if licence not found; false if license found or not yet looked for as
        /// </summary>
        ///
        public bool isLicenseNotFound()
        {
            return licenseNotFound;
        }

        /// <summary>
        /// Ask whether the license was found
        /// </summary>
        /// <returns>true if license Found; false if license not found or not yet looked for as EE functionality not requested</returns>
        public bool isLicenseFound()
        {
            return licenseFound;
        }

        ///<summary>
        /// Load the license to see if there is one, and display the "license expiry" and other messages if required.
        /// This is executed implicitly when the Configuration is instantiated by instantiateConfiguration(),
        /// which is used by anything that runs a Saxon query, stylesheet, or schema validation.
        ///</summary>
        ///
        public override void displayLicenseMessage()
        {
            // Don't try to load the license if it isn't needed
            if (licenseNotFound)
            {
                // No licence search is made in this case. The message appears only when timing
                // output is enabled.
                if (isTiming())
                {
                    getLogger().info("No license file found - running with licensable features disabled");
                }
            }
            else
            {
                // Load the license. This method also emits a message with the license expiry date.
                try
                {
                    verifier.displayLicenseMessage(this);
                    licenseFound = true;
                    // This branch also sets the licensed features, as in every other path that
                    // sets licenseFound.
                    setLicensedFeatures();

                }
                catch (LicenseException err)
                {
                    // Any licence error leaves the configuration marked as unlicensed, whether the
                    // error is then swallowed or rethrown.
                    licenseFound = false;
                    licenseNotFound = true;
                    // A missing licence is only logged. Every other reason is rethrown to the
                    // caller.
                    if (err.getReason() == 3)
                    {
                        getLogger().info("No license file found - running with licensable features disabled");
                    }
                    else
                    {
                        throw;        // exceptions like LicenseExpired and SecurityException are thrown immediately
                    }
                }
            }
        }

        /// <summary>
        /// Make a StyleNodeFactory
        /// </summary>
        /// <param name="compilation">the compilation of which this StyleNodeFactory forms part</param>
        /// <returns></returns>
        public override StyleNodeFactory makeStyleNodeFactory(Compilation compilation)
        {
            PackageData pd = compilation.getPackageData();
            if (pd != null)
            {
                // A module compiled with local licensing can receive the extended style nodes even
                // without a primary licence.
                int localId = pd.getLocalLicenseId();
                int feature = 8;
                if (!isFeatureAllowedBySecondaryLicense(localId, feature) && !isLicensedFeature(feature))
                {
                    // Without either licence, the base edition's factory is used, so extension
                    // instructions are not recognised.
                    return base.makeStyleNodeFactory(compilation);
                }
            }
            return new Saxon.Eej.config.pe.StyleNodeFactoryPE(this, compilation);
        }

        /// <summary>
        /// Factory method: makes an XPath parser corresponding to the version requested.
        /// </summary>
        /// <param name="language">the parser language required: "XQ", "XP" or "PATTERN"</param>
        /// <param name="updating">true if XQuery Update is required (not supported in this edition)</param>
        /// <param name="languageVersion">XPath or XQuery version, for example 31 for version 3.1</param>
        /// <returns>the XPath parser (which might actually be an XQuery parser)</returns>
        /// 
        public override XPathParser newExpressionParser(string language, bool updating, int languageVersion)
        {

            // Update syntax is rejected before the language is examined, so every language refuses
            // it.
            if (updating)
            {
                throw new Saxon.Ejava.lang.IllegalArgumentException("XQuery Update requires Saxon-EE");
            }
            if ("XQ".Equals(language))
            {
                // Only these four version numbers are accepted. Versions below 31 are raised to
                // 31, so a request for 10 or 30 gets a 3.1 parser, while 40 stays at 40.
                if (languageVersion == 40
                        || languageVersion == 31
                        || languageVersion == 30
                        || languageVersion == 10)
                {
                    XQueryParser xqp = new XQueryParser(Math.Max(languageVersion, 31));
                    xqp.setLanguage(Hej.expr.parser.XPathParser.ParsedLanguage.XQUERY, Math.Max(languageVersion, 31));
                    // Saxon syntax extensions are attached only when licensed. Otherwise the
                    // parser handles standard syntax only.
                    if (isLicensedFeature(8))
                    {
                        xqp.setParserExtension(new XQueryParserExtensionPE());
                    }
                    return xqp;

                }
                else
                {
                    throw new Saxon.Ejava.lang.IllegalArgumentException("Unknown XQuery version " + languageVersion.ToString());
                }

            }
            else if ("XP".Equals(language))
            {
                Hej.expr.parser.XPathParser parser = base.newExpressionParser(language, updating, languageVersion);
                // For XPath, the extensions are added only for versions above 20, so XPath 2.0
                // stays without them.
                if (languageVersion > 20 &&
                        isLicensedFeature(8))
                {
                    parser.setParserExtension(new SaxonSyntaxExtension());
                }
                return parser;
            }
            else if ("PATTERN".Equals(language))
            {
                PatternParser par = new PatternParser();
                if (isLicensedFeature(8))
                {
                    par.setParserExtension(new SaxonSyntaxExtension());
                }
                return par;
            }
            else
            {
                return base.newExpressionParser(language, updating, languageVersion);
            }
        }

        /// <summary>
        /// Obtain the function library containing the XQuery Update built-in functions
        /// </summary>
        /// <returns>the XQuery Update function set</returns>
        /// 
        public override BuiltInFunctionSet getXQueryUpdateFunctionSet()
        {
            return XQUpdate10FunctionSet.getInstance();
        }

        /// <summary>
        /// Set the extension binder to be used for a given URI name scheme.
        /// </summary>
        /// <param name="scheme">the name of the URI scheme, or "java", or possibly a space-separated list of schemes
        /// </param>
        /// <param name="binder">the extension binder for the given URI namescheme; may be null
        /// if {@code scheme} is a space-separated list of multiple schemes</param>
        /// 
        public void setExtensionBinder(string scheme, FunctionLibrary binder)
        {
            // The map is created on first use.
            if (extensionBinders == null)
            {
                extensionBinders = new Dictionary<string, FunctionLibrary>(4);
            }
            // A later call with the same scheme string replaces the earlier binder.
            MapUtils.Put(extensionBinders, scheme, binder);
        }

        /// <summary>
        /// Returns the extension binder for a given URI name scheme
        /// </summary>
        /// <param name="scheme">the name of the URI scheme, or "java"</param>
        /// <returns>the extension binder, if one has been set, or null if not.</returns>
        /// 
        public FunctionLibrary getExtensionBinder(string scheme)
        {
            if (extensionBinders == null)
            {
                return null;
            }
            else
            {
                return MapUtils.Get(extensionBinders, scheme);
            }
        }

        /// <summary>
        /// Construct a system function with a given name and arity, provided the name is recognized as a system function name.
        /// If it is not, return null. This method is intended for internal use only. It supports operations
        /// such as saxon:call, which need access to system functions dynamically.
        /// </summary>
        /// <param name="localName">Identifies the name of the required function</param>
        /// <param name="arity">The arity of the required function</param>
        /// <returns>if the name is recognized as the name of a system function, a function item that calls this
        /// function with the given arity; otherwise null</returns>
        /// 
        public override SystemFunction bindSaxonExtensionFunction(string localName, int arity)
        {
            // This throws LicenseException when the feature is unavailable, so the lookup below
            // runs only when licensed.
            checkLicensedFeature(8,
                    "saxon:" + localName + "#" + arity, -1);
            // The vendor set is null until getBuiltInExtensionLibraryList has built it, so the
            // list is built here if that has not happened yet.
            if (vendorFunctionSet == null)
            {
                getBuiltInExtensionLibraryList();
            }
            return getVendorFunctionSet().makeFunction(localName, arity);
        }

        /// <summary>
        /// Add the extension function libraries associated with each of the user-defined URI schemes.
        /// (This applies not only to the {@code java:} scheme but to dynamically-registered schemes.
        /// </summary>
        /// <param name="list">the list of libraries defined in the configuration (this list is added to)</param>
        /// 
        public override void addExtensionBinders(FunctionLibraryList list)
        {
            // Extension binders are added only when external functions are allowed. Registered
            // binders are otherwise ignored.
            if (getBooleanProperty(Feature<bool>.ALLOW_EXTERNAL_FUNCTIONS) && extensionBinders != null)
            {
                foreach (FunctionLibrary lib in extensionBinders.Values)
                {
                    list.addFunctionLibrary(lib);
                }
            }
        }

        /// <summary>
        /// Get a system-defined function with a given name and arity, provided the name is recognized as a system function name.
        /// If it is not, return null.
        /// </summary>
        /// <param name="name">Identifies the name of the required function</param>
        /// <param name="arity">The arity of the required function</param>
        /// <returns>if the name is recognized as the name of a system function, a function item that calls this
        /// function with the given arity; otherwise null</returns>
        /// 
        public override Function getSystemFunction(Saxon.Hej.om.StructuredQName name, int arity)
        {
            try
            {
                // The static context is created on first use and then reused for all lookups.
                if (staticContextForSystemFunctions == null)
                {
                    staticContextForSystemFunctions = new Saxon.Hej.sxpath.IndependentContext(this);
                }
                // A fresh library list is built on every call. The order sets precedence: the
                // standard functions first, then built-in extensions, constructors, integrated
                // functions, and finally the "java" binder, which may be null.
                FunctionLibraryList libList = new FunctionLibraryList();
                libList.addFunctionLibrary(Saxon.Hej.functions.registry.XPath31FunctionSet.getInstance());
                libList.addFunctionLibrary(getBuiltInExtensionLibraryList());
                libList.addFunctionLibrary(new ConstructorFunctionLibrary(this));
                libList.addFunctionLibrary(getIntegratedFunctionLibrary());
                libList.addFunctionLibrary(getExtensionBinder("java"));
                SymbolicName.F sName = new SymbolicName.F(name, arity);
                return libList.getFunctionItem(sName, staticContextForSystemFunctions);
            }
            catch (XPathException)
            {
                // A binding failure is reported as "no such function" instead of an exception.
                return null;
            }
        }

        /// <summary>
        /// Get the library containing the built-in extension functions, provided the relevant feature is licensed
        /// </summary>
        /// <returns>a Function Library containing the built-in extension functions available in this configuration</returns>
        /// 
        public override FunctionLibraryList getBuiltInExtensionLibraryList()
        {
            // This is checked on every call, so the result can switch to the extended list as soon
            // as a licence becomes available.
            if (!isLicensedFeature(8))
            {
                return base.getBuiltInExtensionLibraryList();
            }
            // The check and the assignment happen outside the lock. Two threads may each build a
            // list, and the last assignment wins.
            if (builtInExtensionLibraryList == null)
            {
                builtInExtensionLibraryList = makeBuiltInExtensionLibraryList();
            }
            return builtInExtensionLibraryList;
        }

        private FunctionLibraryList makeBuiltInExtensionLibraryList()
        {
            lock (this) {
                // vendorFunctionSet is assigned here as a side effect, which is what later
                // getVendorFunctionSet calls rely on.
                vendorFunctionSet = makeVendorFunctionSet();
                FunctionLibraryList libList = new FunctionLibraryList();
                libList.addFunctionLibrary(vendorFunctionSet);
                libList.addFunctionLibrary(MathFunctionSet.getInstance());
                libList.addFunctionLibrary(MapFunctionSet.getInstance());
                libList.addFunctionLibrary(ArrayFunctionSet.getInstance());
                libList.addFunctionLibrary(EXPathBinaryFunctionSet.getInstance());
                libList.addFunctionLibrary(Hej.functions.registry.ExsltCommonFunctionSet.getInstance());
                // File-system functions are included only if external functions are allowed when
                // the list is first built. Later changes to that property do not alter the cached
                // list.
                if (getBooleanProperty(Feature<bool>.ALLOW_EXTERNAL_FUNCTIONS))
                {
                    libList.addFunctionLibrary(EXPathFileFunctionSet.getInstance());
                }
                return libList;
            }
        }

        /// <summary>
        /// Construct the function library containing vendor-supplied functions
        /// </summary>
        /// <returns>the extension function library, or null if the feature is not licensed</returns>

        protected internal virtual BuiltInFunctionSet makeVendorFunctionSet()
        {

            if (isLicensedFeature(8))
            {
                return new VendorFunctionSetPE(this);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get the vendor function set. Note that there
        /// is no requirement to have a vendor function set, so this method
        /// may return null.
        /// </summary>
        /// <returns>the vendor function set</returns>

        public BuiltInFunctionSet getVendorFunctionSet()
        {
            return vendorFunctionSet;
        }

        /// <summary>
        /// Declare any function libraries containing built-in extension functions that are specific to this
        /// Configuration.
        /// </summary>
        /// 
        public void declareBuiltInExtensionFunctions()
        {

        }

        /// <summary>
        /// Register the (pre-loaded) namespaces for extension elements.
        /// Note that it is not an error to register a namespace for which there is no ExtensionElementFactory
        /// </summary>
        /// 
        public virtual void declareBuiltInExtensionElementNamespaces()
        {
            // register the Saxon extension namespace
            try {
                // These factories are registered from the constructor, so user code can replace
                // them later by registering the same namespace.
                setExtensionElementNamespace(
                NamespaceConstant.SAXON,
                    new SaxonElementFactory());
            // for backwards compatibility, also register the Saxon 6.5.3 namespace
                setExtensionElementNamespace(
                    NamespaceConstant.SAXON6,
                    new Saxon6ElementFactory());
            }
            catch (XPathException err) {
                // Both namespaces are fixed constants, so this conversion of a checked exception
                // into an unchecked one is not expected to run.
                throw new Saxon.Ejava.lang.IllegalStateException(err.Message); // can't actually happen

            }
        }

        /// <summary>
        /// Register an ExtensionElementFactory for a user-defined namespace.
        /// <p>Note that the factory is per XML namespace, so the same element factory gets
        /// invoked from all stylesheets, both from this configuration, and
        /// from any other configuration that shares the same Name Pool.</p>
        /// </summary>
        /// <param name="namespace">the namespace URI to be bound to this extension (in practice, this is
        /// always a namespace URI established by convention)
        /// </param>
        /// <param name="factory">the ExtensionElementFactory</param>
        /// <exception cref="XPathException">if this namespace is reserved.</exception>
        /// 
        public void setExtensionElementNamespace(string @namespace, ExtensionElementFactory factory)
        {
            // Reserved namespaces are refused so that extension instructions cannot claim standard
            // namespaces.
            if (NamespaceConstant.isReserved(@namespace))
            {
                throw new XPathException(
                        "Namespace " + @namespace + " is reserved: it cannot be used for extension instructions");
            }
            if (xsltExtensionElementNamespaceMap == null)
            {
                xsltExtensionElementNamespaceMap = new Dictionary<string, ExtensionElementFactory>(4);
            }
            // Registering the same namespace again replaces the earlier factory.
            MapUtils.Put(xsltExtensionElementNamespaceMap, @namespace, factory);
        }

        /// <summary>
        /// Get an ExtensionElementFactory for a particular extension namespace.
        /// Used by top-level modules that reference extension functions and
        /// elements.
        /// </summary>
        /// <param name="namespace">the namespace URI bound to this extension</param>
        /// <returns>the registered ExtensionElementFactory, or
        /// null if there is no registered ExtensionElementFactory.</returns>
        /// 
        public ExtensionElementFactory getExtensionElementFactory(string @namespace)
        {
            if (xsltExtensionElementNamespaceMap == null)
            {
                return null;
            }
            else
            {
                return MapUtils.Get(xsltExtensionElementNamespaceMap, @namespace);
            }
        }

        /// <summary>
        /// Determine if an extension element with a given name is available
        /// </summary>
        /// <param name="qName">the name of the extension element</param>
        public override bool isExtensionElementAvailable(StructuredQName qName)
        {
            // gets called at compile time only, so no thread safety requirement
            ExtensionElementFactory factory = getExtensionElementFactory(qName.getURI());
            // A namespace is available only if a factory is registered for it and that factory
            // maps the local name to a class.
            return (factory != null && factory.getExtensionClass(qName.getLocalPart()) != (System.Type)null);

        }


        /// <summary>
        /// An extension function in another language (or a Saxon extension written in Java) may return a Java
        /// object. This presents a problem for the XSLT or XQuery processor, which needs to allocate an
        /// item type to the returned value. This method allocates an external object type to the object: in
        /// effect, the class of the object is used as its type name. One type is cached for each class.
        /// </summary>
        /// <param name="theClass">the class</param>
        /// <returns>the corresponding external object type</returns>
        /// 
        public JavaExternalObjectType getJavaExternalObjectType(System.Type theClass)
        {
            // The lookup and the insert both happen inside this lock, so each class gets exactly
            // one cached type instance.
            lock(this) {
                JavaExternalObjectType type = MapUtils.Get(externalObjectTypeCache, theClass);
                if (type == null) {
                    type = new JavaExternalObjectType(theClass);
                    MapUtils.Put(externalObjectTypeCache, theClass, type);
                }
                return type;
            }
        }

        
        /// <summary>
        /// Resolve a Source into an Active Source
        /// </summary>
        /// <param name="source">the incoming source</param>
        /// <param name="config">this configuration</param>
        /// <returns> the active source, or null if no match was found</returns>
        public override Hej.lib.ActiveSource resolveSource(Source source, Hej.Configuration config)
        {
            // The base edition's resolution is tried first. Pull sources are handled only when it
            // returns null.
            Hej.lib.ActiveSource as1 = base.resolveSource(source, config);
            if (as1 != null)
            {
                return as1;
            }
            if (source is Hej.pull.PullProvider)
            {
                // This throws LicenseException if the feature is unlicensed, so no PullSource is
                // created in that case.
                checkLicensedFeature(8, "pull processing", -1);
                return new Hej.pull.PullSource((Hej.pull.PullProvider)source);
            }

            return null;
        }

        /// <summary>
        /// Create a compiled xsl:mode object
        /// </summary>
        /// <param name="modeName">the name of the mode to be created</param>
        /// <param name="compilerInfo">the compiler version</param>
        /// <returns>the created xsl:mode definition</returns>
        /// 
        public override Hej.trans.SimpleMode makeMode(Hej.om.StructuredQName modeName, CompilerInfo compilerInfo)
        {
            return new ModePE(modeName);
        }

        private class PEStaticQueryContextFactory:StaticQueryContextFactory
        {
            private readonly ProfessionalConfiguration outerInstance;
            public PEStaticQueryContextFactory(ProfessionalConfiguration outerInstance)
            {
                this.outerInstance = outerInstance;
            }

            /// <summary>
            /// The config argument is ignored. The context is always built for the configuration
            /// that owns this factory.
            /// </summary>
            public override StaticQueryContext newStaticQueryContext(Hej.Configuration config, bool copyFromDefault)
            {
                return new StaticQueryContextPE(outerInstance, copyFromDefault);
            }
        }

        private class NuisanceSerializerFactory:SerializerFactoryPE
        {
            private readonly ProfessionalConfiguration outerInstance;
            /// <summary>
            /// outerInstance and arg1 are the same configuration at the only call site.
            /// </summary>
            public NuisanceSerializerFactory(ProfessionalConfiguration outerInstance, ProfessionalConfiguration arg1):base(arg1)
            {
                this.outerInstance = outerInstance;
            }

            public override Receiver getReceiver(Result result, SerializationProperties parameters, PipelineConfiguration pipe)
            {
                Receiver r = base.getReceiver(result, parameters, pipe);
                // This prevents double wrapping, which would insert asterisks into text that has
                // already been marked.
                if (r is EvaluationNuisance)
                {
                    return r;
                }
                else
                {
                    return new EvaluationNuisance(r);
                }
            }
        }
    }
}
