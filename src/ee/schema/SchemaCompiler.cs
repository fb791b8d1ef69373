using System;
using System.Collections;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema.fsa;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Ejavax.xml.transform;
using Saxon.Impl.Helpers;
using System.Collections.Generic;
using System.IO;
using Saxon.Api;
using Saxon.Hej.expr.parser;
using Saxon.Hej.s9api;

namespace Saxon.Eej.ee.schema
{

    /**
     * Compiler of a schema document. This takes a list of source documents, typically one or more source
     * nodes containing XSD schema documents, and compiles a SchemaPackage.
     * A SchemaCompiler cannot be used more than once. Where more than one schema document is to be read, each
     * one may refer directly or indirectly to the others using xs:include, xs:import, or xs:redefine directives.
     *
     * @since 9.7, refactored as a result of the work on JAXP 1.3 support
     */

    public class SchemaCompiler  {
        public const int LANGUAGE_XSD_VERSION_10 = 10, LANGUAGE_XSD_VERSION_11 = 11, UNBOUNDED = Particle.UNBOUNDED;

        private readonly EnterpriseConfiguration config;
        private PreparedSchema preparedSchema;
        private int xsdlVersion = 10;
        /// <summary>
        /// This holds two values, minimum then maximum. Occurrence bounds at or above them use
        /// counting automata instead of expanded ones.
        /// </summary>
        private int[] occurrenceLimits;
        /*@Nullable*/ private readonly SchemaURIResolver schemaURIResolver = null;
        private ErrorReporter errorReporter;
        /// <summary>
        /// Keys combine the system ID and target namespace with "##". The same document read under
        /// two different namespaces, as happens with chameleon includes, therefore gets two
        /// separate entries.
        /// </summary>
        private readonly Dictionary<String, XSDSchema> documentsAlreadyRead = new Dictionary<string, XSDSchema> (10);
        /// <summary>
        /// This holds system IDs whose reading has started but not finished, so include or import
        /// cycles can be detected.
        /// </summary>
        private readonly HashSet<String> documentsBeingRead = new HashSet<string>(10);
        /// <summary>
        /// This holds "componentType EQName" keys, so each missing component is reported only once.
        /// </summary>
        private readonly ISet<String> componentsReportedMissing = new HashSet<string>();
        private Dictionary<IdentityConstraintReference, SchemaType> identityConstraintsAwaitingTypeChecking = null;
        private ISet<UserComplexType> scheduledForAutomaton = new HashSet<UserComplexType>();
        /// <summary>
        /// Each entry is a pair of types, base first and derived second. Arrays compare by
        /// reference, so adding the same pair twice creates two entries and two checks.
        /// </summary>
        private ISet<UserComplexType[]> scheduledForAutomatonCheck = new HashSet<UserComplexType[]>();
        int errorCount;
        private readonly bool allowDanglingReferences;
        private PipelineConfiguration pipelineConfiguration;
        private SchemaDocumentTransformer chameleonTransformer;
        private SchemaDocumentTransformer overrideTransformer;

        /**
         * Create a SchemaCompiler, initializing from configuration information held in the Processor
         *
         * @param config The Processor to be used as the context for compiling a schema
         */

        public SchemaCompiler(EnterpriseConfiguration config) {
            this.config = config;
            this.errorReporter = config.makeErrorReporter();
            schemaURIResolver = config.getSchemaURIResolver();
            occurrenceLimits = config.getOccurrenceLimits();
            allowDanglingReferences = config.getBooleanProperty(Feature<bool>.ALLOW_UNRESOLVED_SCHEMA_COMPONENTS);
        }

        /**
         * Get the Configuration
         *
         * @return the configuration
         */

        public EnterpriseConfiguration getConfiguration() {
            return this.config;
        }

        /*@NotNull*/
        /**
         * Get the NamePool
         *
         * @return the name pool
         */
        public NamePool getNamePool() {
            return this.config.getNamePool();
        }

        /**
         * Set XSD language version 1.0 or 1.1
         *
         * @param version 10 for 1.0 and 11 for 1.1
         */

        public void setLanguageVersion(int version) {
            xsdlVersion = version;
        }

        /**
         * Get XSD language version
         *
         * @return 10 for 1.0 and 11 for 1.1
         */

        public int getLanguageVersion() {
            return xsdlVersion;
        }


        /**
         * Set the PreparedSchema which will hold the result of the compilation.
         *
         * @param schema the PreparedSchema
         */

        public void setPreparedSchema(PreparedSchema schema) {
            preparedSchema = schema;
        }

        /*@Nullable*/

        /**
         * Get the PreparedSchema object that defines (or will define) the output.
         * Return null if the compiled schema is now maintained by the conventional SchemaManager
         */

        public PreparedSchema getPreparedSchema() {
            return preparedSchema;
        }

        /*@NotNull*/

        /**
         * Get the ErrorReporter in use.
         *
         * @return the ErrorReporter
         */
        public ErrorReporter getErrorReporter() {
            if (errorReporter == null) {
                errorReporter = config.makeErrorReporter();
            }
            return errorReporter;
        }

        /**
         * Set the ErrorReporter to be used.
         *
         * @param reporter the ErrorReporter to be used
         */

        public void setErrorReporter(ErrorReporter reporter) {
            errorReporter = reporter;
        }

        /**
         * Get the number of errors reported. Returns zero if no errors were reported.
         *
         * @return the number of errors reported
         */

        public int getErrorCount() {
            return errorCount;
        }



        /**
         * Set the occurrence limits (for <code>minOccurs</code> and <code>maxOccurs</code>) that are allowed
         * without causing automata to be expanded.
         *
         * @param minimum minOccurs values of this value or greater will be represented using a counting FSA,
         *                if the value is greater than the maximum then effectively all minOccurs values will be expanded
         * @param maximum maxOccurs values of this value or greater will be represented using a counting FSA,
         *                if this value is too low then effectively all maxOccurs values will be represented
         *                using a counting FSA
         * @throws IllegalArgumentException if minimum is less than 1 or not less than maximum
         */

        public void setOccurrenceLimits(int minimum, int maximum) {
            // minimum must be at least 1 and strictly below maximum. For example, (1, 1) and (0,
            // 5) are both rejected.
            if (minimum < 1 || minimum >= maximum) {
                throw new IllegalArgumentException("Invalid occurrence limits: min<1 or max<min");
            }
            occurrenceLimits = new int[] {minimum, maximum};
        }

        /**
         * Get the occurrence limits to be used internally in the construction of FSAs
         *
         * @return an array of two integers giving minimum and maximum
         */

        public int[] getOccurrenceLimits() {
            return occurrenceLimits;
        }

        /**
         * Flag a schema document as being in the process of being read.
         *
         * @param systemId the system identifier of the document
         */
        public void setBeingRead(String systemId) {
            documentsBeingRead.Add(systemId);
        }

        /**
         * Ask whether a document is in the process of being read
         *
         * @param systemId the system identifier of the document
         * @return true if the document is in the process of being read
         */
        public bool isBeingRead(String systemId) {
            return documentsBeingRead.Contains(systemId);
        }

        /**
         * Say that we have now finished reading a schema document
         *
         * @param systemId the system identifier of the document
         * @param schema   The document that has been read
         */
        public void markAsRead(String systemId, XSDSchema schema) {
            documentsBeingRead.Remove(systemId);
            // The key format must match getExistingSchemaDocument exactly. For example,
            // "file:/a.xsd" with namespace "urn:x" becomes "file:/a.xsd##urn:x".
            MapUtils.Put(documentsAlreadyRead, systemId + "##" + schema.getTargetNamespace(), schema);
        }

        public bool isAllowDanglingReferences() {
            return allowDanglingReferences;
        }

        /**
         * Get a compiled schema that is already available, identified by systemId and targetNamespace
         *
         * @param systemId        the absolute URI of the location of the document
         * @param targetNamespace the target namespace of the document
         * @return the already-compiled document having this URI and targetNamespace, or null if not available
         */
        public XSDSchema getExistingSchemaDocument(/*@NotNull*/ String systemId, /*@NotNull*/ String targetNamespace) {
            return MapUtils.Get(documentsAlreadyRead, systemId + "##" + targetNamespace);
        }

        /*@Nullable*/

        /**
         * Get the PipelineConfiguration.
         *
         * @return the PipelineConfiguration
         */
        public PipelineConfiguration getPipelineConfiguration() {
            return pipelineConfiguration;
        }

        /**
         * Set the pipeline configuration
         *
         * @param pipelineConfiguration set the pipeline configuration to be used
         */

        public void setPipelineConfiguration(PipelineConfiguration pipelineConfiguration) {
            this.pipelineConfiguration = pipelineConfiguration;
        }



        /*@Nullable*/

        /**
         * Get the schema URI resolver
         *
         * @return the schema URI resolver
         */

        public SchemaURIResolver getSchemaURIResolver() {
            return schemaURIResolver;
        }

        /**
         * Read a single schema document.
         *
         * @param pipe           The pipeline configuration
         * @param baseURI        The base URI in effect for resolving the schemaLocation (file location of the source document on which this
         *                       instruction appears)
         * @param schemaLocation The URI of the location of the imported document (as written, not resolved)
         * @param expected       The target namespace that the imported document is expected to have (may be null
         *                       if there are no expectations). This is used when the import declaration does not
         *                       specify the namespace explicitly. If it conflicts with the declared target namespace
         *                       in the document then an error will be reported.
         * @return the actual target namespace of the document
         * @throws SchemaException if a failure occurs reading or processing the schema
         */

        public String readSchema(PipelineConfiguration pipe, /*@Nullable*/ String baseURI, String schemaLocation, /*@Nullable*/ String expected) {

            Source source = SchemaReader.getSource(baseURI, schemaLocation, this, expected);
            if (source == null) {
                throw new SchemaException("No schema could be loaded at location " + schemaLocation);
            }
            SchemaDocument schemadoc = SchemaReader.read(source, this, pipe, null);

            String ns;
            // A compiled SCM document is imported directly into the configuration. It reports back
            // the expected namespace, not one read from the document.
            if (schemadoc.isCompiledSchemaDocument()) {
                try {
                    getConfiguration().importComponents(schemadoc.getDocument().getRootNode().asActiveSource());
                    ns = expected;
                } catch (XPathException e) {
                    throw new SchemaException(e);
                }
            } else {
                // A source document is checked against the expected namespace and then validated,
                // so its declared namespace is what gets returned.
                ns = processSchemaDocument(schemadoc, schemaLocation, expected);
            }
            return ns;
        }

        private String processSchemaDocument(SchemaDocument schemadoc, /*@Nullable*/ String schemaLocation, /*@Nullable*/ String expected)
        {
            if (schemadoc.isCompiledSchemaDocument()) {
                // no work to be done here
                return expected;
            }

            String actualTargetNamespace = schemadoc.getTargetNamespace();

            // A null expected namespace means no check is made, and whatever the document declares
            // is accepted.
            if (expected != null && !expected.Equals(actualTargetNamespace)) {
                SchemaException err = new SchemaException("Schema " +
                                                          (schemaLocation == null ? "" : "at location " + schemaLocation + " ") +
                                                          "has target namespace \"" +
                                                          actualTargetNamespace +
                                                          "\" but requested namespace was \"" +
                                                          expected + "\"");
                // The error code is set only for inline schemas, which have no location.
                if (schemaLocation == null) {
                    err.setErrorCode("XTSE0215");
                }
                throw err;
            }

            PreparedSchema ps = schemadoc.getXSDSchema().getSchema();
            // validate reads and resets the preparedSchema field, so it is pointed at this
            // document's schema first and cleared afterwards. This leaves no per-document state
            // behind for the next call.
            preparedSchema = ps;
            this.validate(schemadoc);

            preparedSchema = null;

            // Register all global parameters and local params used at top level.
            foreach(GlobalParam p in schemadoc.getXSDSchema().getGlobalParams())
            {
                ps.addGlobalParam(p);
            }

            return actualTargetNamespace;
        }

        /**
         * Incorporate a PreparedSchema containing previously-compiled schema components into the schema being
         * compiled
         *
         */

        private void retainSchemaComponents(PreparedSchema ps) {
            if (preparedSchema == null) {
                // this only happens if the schema being compiled is empty
                preparedSchema = ps;
            } else {
                preparedSchema = PreparedSchema.merge(preparedSchema, ps);
            }
        }

        /**
         * Read multiple schema documents. This uses a more efficient algorithm than repeatedly calling readSchema() to
         * read one document at a time: the optimization avoids repetitive validation, and allows forwards references
         * spanning multiple schemas.
         *
         * @param pipe            The pipeline configuration
         * @param baseURI         The base URI in effect for resolving the schemaLocation (file location of the source document on which this
         *                        instruction appears)
         * @param schemaLocations The URIs of the locations of the imported documents (as written, not resolved).
         *                        This may be an empty list, indicating that there are no locations to be read, but the request
         *                        should succeed without error. Note that if there are multiple locations, they must all have the same
         *                        target namespace.
         * @param expected        The target namespace that the imported document is expected to have (may be null
         *                        if there are no expectations). This is used when the import declaration does not
         *                        specify the namespace explicitly. If it conflicts with the declared target namespace
         *                        in the document then an error will be reported.
         * @throws SchemaException if a failure occurs reading or processing any of the schemas
         */

        public void readMultipleSchemas(PipelineConfiguration pipe, /*@Nullable*/ String baseURI, IList<string> schemaLocations, /*@Nullable*/ String expected)
        {
            // The list is copied into an array because SchemaReader.getSources takes an array. The
            // index i below still refers to the same positions in both.
            String[] locations = new String[schemaLocations.Count];
            int n = 0;
            foreach(string location in schemaLocations ) {
                locations[n++] = location;
            }

            Source[] sources = SchemaReader.getSources(baseURI, locations, this, expected);
            // An empty list of locations is allowed and simply does nothing, as the contract
            // promises.
            if (sources.Length == 0) {
                return;
            }

            // success records that at least one document was read. A namespace mismatch found
            // after that point still ends up as the thrown failure.
            bool success = false;
            SchemaException failure = null;
            PreparedSchema ps = null;

            for (int i = 0; i < sources.Length; i++) {
                try {
                    Source source = sources[i];
                    if (source == null) {
                        throw new SchemaException("Unable to load schema at " + schemaLocations[i]);
                    }
                    SchemaDocument schemadoc = SchemaReader.read(source, this, pipe, null);
                    if (schemadoc.isCompiledSchemaDocument()) {
                        throw new SchemaException("Only source schema documents (not SCM compiled schemas) are accepted here");
                    }

                    success = true;
                    PreparedSchema contents = schemadoc.getXSDSchema().getSchema();
                    // Every document read is merged into one schema, and the merged schema is
                    // validated once at the end. This lets forward references cross from one
                    // document to another.
                    if (ps == null) {
                        ps = contents;
                    } else {
                        ps = PreparedSchema.merge(ps, contents);
                    }

                    String actualTargetNamespace = schemadoc.getTargetNamespace();
                    if (expected != null && !expected.Equals(actualTargetNamespace)) {
                        throw new SchemaException("Schema at " +
                                                  locations[i] +
                                                  " has target namespace \"" +
                                                  actualTargetNamespace +
                                                  "\" but requested namespace was \"" +
                                                  expected + "\"");
                    }
                } catch (SchemaException e) {
                    // some failures, typically details of missing schema documents, are non-fatal
                    if (e.getException() is IOException) {  // causes of the error could include SocketException etc.
                        XmlProcessingException xe = new XmlProcessingException(e);
                        xe.setWarning(true);
                        pipe.getErrorReporter().report(xe);
                    } else {
                        failure = e;
                    }
                }
            }
            if (failure != null) {
                throw failure;
            }
            // If every source failed with an I/O problem, no failure is recorded, so this is the
            // error the caller sees.
            if (!success) {
                throw new SchemaException("No valid schema was found");
            }
            preparedSchema = ps;
            // The automata are built and checked only after the whole merged schema has been
            // validated, because validation is what schedules them.
            if (!ps.validate(this)) {
                throw new SchemaException("The schema is invalid");
            }
            makeAllAutomata();
            checkAllAutomata();

            preparedSchema = null;
        }

        /**
         * Read an inline schema within a host document
         *
         * @param root          the root element (schema element) of the inline schema document
         * @param expected      The target namespace that the host element expects the inline schema
         *                      to have. This is supplied particularly when processing XSI schema hints,
         *                      where the hint has an explicit namespace prefix. If there is a conflict
         *                      between the target namespace of the schema document and the expected
         *                      namespace, then a SchemaException is thrown.
         * @param errorReporter ErrorReporter for receiving notifications of schema errors.
         *                      If null is supplied, the existing error reporter is retained
         * @return the target namespace of the supplied schema
         * @throws SchemaException if processing fails because the document is not a schema,
         *                         or because it is not valid against the meta-schema, or because
         *                         the target namespace of the schema is wrong.
         */

        public String readInlineSchema(/*@NotNull*/ NodeInfo root, /*@Nullable*/ String expected, /*@Nullable*/ ErrorReporter errorReporter)
        {
            ErrorReporter er = errorReporter == null ? getErrorReporter() : errorReporter;
            // The chosen reporter replaces the compiler's own, so errors reported later go to it
            // as well.
            setErrorReporter(er);
            PipelineConfiguration pipe = config.makePipelineConfiguration();
            pipe.setErrorReporter(er);
            pipe.setHostLanguage(Api.HostLanguage.XML_SCHEMA);

            SchemaDocument doc = SchemaReader.read(root.asActiveSource(), this, pipe, null);
            // Passing a null location marks the document as inline. A namespace mismatch then
            // carries the XTSE0215 code.
            return processSchemaDocument(doc, null, expected);
        }

        /**
         * Compile a schema.
         *
         * @throws SchemaException if a schema error is found
         */

        public void compile()
        {
            // This relies on preparedSchema being set. validate is where that happens, just before
            // it calls this method.
            if (!preparedSchema.validate(this)) {
                throw new SchemaException("The schema is invalid");
            }
        }

        /**
         * Compile a schema document. This method returns a PreparedSchema containing only
         * the components from the schema document itself, not those from any imported schema documents. The main reason for
         * using this method is that it returns the PreparedSchema directly.
         *
         * @param doc the schema document (source schema document, not a compiled package)
         * @return the PreparedSchema representing this schema document
         * @throws SchemaException if there are errors in the schema
         */

        /*@NotNull*/
        public PreparedSchema validate(/*@NotNull*/ SchemaDocument doc) {
            if (doc.isCompiledSchemaDocument()) {
                throw new SchemaException("Only source schema documents (not SCM compiled schemas) are accepted here");
            }

            XSDSchema xsdSchema = doc.getXSDSchema();
            preparedSchema = xsdSchema.getSchema();
            int ec = xsdSchema.getErrorCount();

            // Errors already counted while reading the document stop compilation before any
            // validation is attempted. For example, a count of 3 reports "3 errors were found".
            if (ec > 0) {
                throw new SchemaException((ec == 1 ? "One error was" : ec + " errors were") +
                                          " found while processing the schema");
            }

            foreach (GlobalParam p in xsdSchema.getGlobalParams()) {
                preparedSchema.addGlobalParam(p);
            }

            // The order matters. Validation schedules the automata, they must be built before the
            // subsumption check, and the check needs both machines to exist.
            compile();
            makeAllAutomata();
            checkAllAutomata();
            PreparedSchema result = preparedSchema;
            // The result is handed to the caller and the field is cleared, so the compiler holds
            // no reference to the schema afterwards.
            preparedSchema = null;
            return result;
        }

        /**
         * To be called when a component is missing.
         *
         * @param componentType The type of component, eg "element"
         * @param componentName The missing component name
         * @return true if not already reported
         */

        public bool reportMissingComponent(String componentType, StructuredQName componentName) {
            String key = componentType + " " + componentName.getEQName();
            // HashSet.Add returns false for a key that is already present, so only the first
            // report for each component returns true.
            return componentsReportedMissing.Add(key);
        }

        /**
         * Report an error to the ErrorReporter.
         *
         * @param message The error message
         * @param locator The static location of the error
         */

        public void error(String message, /*@Nullable*/ Location locator) {
            errorCount++;
            XmlProcessingIncident err = new XmlProcessingIncident(message, "SXXP0006", locator);
            getErrorReporter().report(err);
        }

        /**
         * Report a warning
         *
         * @param message The error message
         * @param locator The static location of the warning
         */

        public void warning(String message, /*@Nullable*/ Location locator) {
            // Warnings raised inside the override stylesheet are pointed at a descriptive
            // pseudo-location rather than the stylesheet itself. The -1 values mean no line or
            // column is known.
            if (locator != null && locator.getSystemId() != null && locator.getSystemId().EndsWith("override.xsl")) {
                locator = new Loc("schema_document_resulting_from_override_processing", -1, -1);
            }
            XmlProcessingIncident err = (XmlProcessingIncident)new XmlProcessingIncident(message, "SXWN9000", locator).asWarning();
            getErrorReporter().report(err);
        }

        /**
         * Record that a keyref could not be checked because there was insufficient type information
         *
         * @param constraint      the keyref constraint
         * @param contextItemType the type of item that will be supplied as context item.
         */

        public void addPendingTypeCheck(IdentityConstraintReference constraint, SchemaType contextItemType) {
            if (identityConstraintsAwaitingTypeChecking == null) {
                identityConstraintsAwaitingTypeChecking = new Dictionary<IdentityConstraintReference, SchemaType>(20);
            }
            MapUtils.Put(identityConstraintsAwaitingTypeChecking, constraint, contextItemType);
        }

        /**
         * Type-check identity constraints (such as xsd:keyref) if this has not already been done
         *
         */

        public void typeCheckIdentityConstraints() {
            try {
                if (identityConstraintsAwaitingTypeChecking != null) {
                    // Pending keyref checks are run together once the types they depend on are
                    // available. The table is then dropped, so a second call does nothing.
                    foreach(KeyValuePair<IdentityConstraintReference,SchemaType> entry in identityConstraintsAwaitingTypeChecking) {
                        IdentityConstraint ic = (IdentityConstraint)entry.Key.getTarget();
                        SchemaType cit = entry.Value;
                        ic.typeCheck(this, cit);
                    }
                    identityConstraintsAwaitingTypeChecking = null;
                }
            } catch (XPathException e) {
                throw new SchemaException(e);
            }
        }

        /*@NotNull*/
        /**
         * Perform chameleon schema transformation on a schema that has been read into a tree by a SourceResolver
         *
         * @param input    the un-transformed schema. This will be a document node containing a single schema element.
         * @param referrer the element in the parent schema document containing the xs:include or xs:override element
         * @return the transformed schema document. That is, the input adjusted for a chameleon include. This will
         *         be a document node containing a single schema element.
         */

        public SchemaDocument doChameleonTransformation(
                NodeInfo input, SchemaElement referrer) {
            // The transformer is created on first use and kept for any later chameleon includes in
            // the same compilation.
            if (chameleonTransformer == null) {
                chameleonTransformer = new SchemaDocumentTransformer(config, "chameleon.xsl");
            }
            var gp = new GlobalParameterSet();
            // The included document takes on the target namespace of the schema that includes it,
            // which is the essence of a chameleon include.
            gp.put(new StructuredQName("", "", "newTargetNamespace"), 
                   new AnyURIValue(referrer.getXSDSchema().getTargetNamespace()));
            TreeInfo nodeInfo = chameleonTransformer.transform(this, pipelineConfiguration, referrer, input, gp);
            return new SchemaDocument(nodeInfo);
        }

        /*@NotNull*/

        /**
         * Perform override schema transformation on a schema that has been read into a tree by a SourceResolver
         *
         * @param input    the un-transformed schema
         * @param referrer the element in the parent schema containing the xs:override element
         * @return the transformed schema. That is, the input adjusted for overrides.
         */

        public SchemaDocument doOverrideTransformation(
                NodeInfo input, SchemaElement referrer) {
            if (overrideTransformer == null) {
                overrideTransformer = new SchemaDocumentTransformer(config, "override.xsl");
            }
            GlobalParameterSet globalParamValues = new GlobalParameterSet();
            // The whole xs:override element is passed in, so the stylesheet can substitute the
            // overriding definitions.
            globalParamValues.put(
                    new StructuredQName("","","overrideElement"),
                    referrer);
            TreeInfo nodeInfo = overrideTransformer.transform(this, this.pipelineConfiguration, referrer, input, globalParamValues);
            return new SchemaDocument(nodeInfo);

        }

        public void scheduleAutomaton(UserComplexType type) {
            scheduledForAutomaton.Add(type);
        }

        public void scheduleAutomatonCheck(UserComplexType @base, UserComplexType sub) {
            scheduledForAutomatonCheck.Add(new UserComplexType[]{@base, sub});
        }

        public void makeAllAutomata() {
            foreach (UserComplexType type in scheduledForAutomaton) {
                type.makeAutomaton(this);
            }
        }

        public void checkAllAutomata() {
            foreach (UserComplexType[] check in scheduledForAutomatonCheck) {
                UserComplexType subType = check[1];
                UserComplexType baseType = check[0];
                String c = FiniteStateMachine.subsumesMachine(baseType.getFiniteStateMachine(), subType.getFiniteStateMachine(), this);
                if (c != null) {
                    String msg;
                    // A leading "?" marks a result that could not be decided. That marker is
                    // stripped from the message, and the case is still treated as an error.
                    if (c.StartsWith("?")) {
                        msg = "Saxon is unable to determine whether or not the content model of the complex type " +
                              subType.getDescription() + " is a valid restriction of the content model of the type " + baseType.getDescription() + ". " +
                              c.Substring(1);
                    } else {
                        msg = "The content model of the complex type " + subType.getDescription() + " is not a valid restriction of the content model of the type " +
                              baseType.getDescription() + ". " +
                              c;
                    }
                    // The error is counted and reported first, then thrown. The first failing pair
                    // therefore stops the check, and no later pairs are examined.
                    error(msg, subType);
                    throw new SchemaException(msg);
                }
            }
        }
    }
}
