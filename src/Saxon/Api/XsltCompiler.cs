using System;
using System.IO;
using Saxon.Api.Support;
using Saxon.Impl.Helpers;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.trans;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.functions;
using Saxon.Ejavax.xml.transform.stream;

namespace Saxon.Api
{

    /**
 * An <code>XsltCompiler</code> object allows XSLT 3.0 stylesheets to be compiled. The compiler holds information that
 * represents the static context for the compilation.
 *
 * <p>To construct an <code>XsltCompiler</code> use the factory method {@link Processor#newXsltCompiler} on the
 * <code>Processor</code> object.
 *
 * <p>An <code>XsltCompiler</code> may be used repeatedly to compile multiple queries. Any changes made to the
 * <code>XsltCompiler</code> (that is, to the static context) do not affect queries that have already been compiled.
 * An <code>XsltCompiler</code> may be used concurrently by multiple threads, but it should not then be modified once
 * it has been used to compile a stylesheet.</p>
 */ 
     [Serializable]
    public class XsltCompiler {

        private Processor processor;
        private System.Uri baseUri;
        private Saxon.Hej.s9api.XsltCompiler jXsltCompiler;
        private ResourceResolver resourceResolver;
        private ErrorReporter _errorReporter;

        private IDictionary<QName, XdmValue> variableList = new Dictionary<QName, XdmValue>();

        /**
        * Protected constructor for the <code>XsltCompiler</code> class.
        */
        internal XsltCompiler(Processor processor) {
            // The Processor's resource resolver is installed on the compiler info. The local
            // resourceResolver stays null, so Compile(Uri) dereferences URIs directly until
            // StylesheetModuleResolver is set.
            this.processor = processor;
            jXsltCompiler = processor.JProcessor.newXsltCompiler();
            jXsltCompiler.getUnderlyingCompilerInfo().setResourceResolver(processor.Implementation.getResourceResolver());
            resourceResolver = null;
        }
    
    /**
     * Set the base URI of all stylesheet modules used with this <code>XsltCompiler</code>
     *
     * @param baseUri the base URI to be used
     */ 
        public System.Uri BaseUri {
            get{ return baseUri;}
            set{ baseUri = value;}
        }
    
    /**
     * Set the default XPath collation.
     * <p>The collation name must have been registered with the {@link Processor} and it must identify
     * a collation that is available in the license: for example, collations from the ICU library
     * are generally not available in a secondary processor, and Saxon-EE collations are not available
     * under an HE license.</p>
     * @param name the name to be used as the default collation
     */
        public string DefaultCollationName {
            get{ return jXsltCompiler.getDefaultCollation();}
            set{ jXsltCompiler.declareDefaultCollation(value);}
        }

        /**
         * Get the <code>Processor</code> from which this <code>XsltCompiler</code> was
         * constructed.
         *
         * @return the <code>Processor</code> to which this <code>XsltCompiler</code> belongs.
         */
        public Processor Processor {
            get{ return processor; }
        }

    /**
     * Set URI resolver for included or imported modules.
     *
     * @param resolver - the URIResolver. This is used when processing xsl:include, xsl:import,
     *                 and xsl:import-schema elements, to retrieve the stylesheet module identified by
     *                 the URI in the href or schemaLocation attributes.
     *                 </p>
     */
        public ResourceResolver StylesheetModuleResolver {
            get{ return resourceResolver;}
            // The supplied resolver is kept for Compile(Uri) and also wrapped for the underlying
            // compiler. The same object therefore serves the principal module and any xsl:include
            // or xsl:import.
            set {
                resourceResolver = value;
                jXsltCompiler.setResourceResolver(new JResourceResolverWrappingCS(value, processor.Implementation));
            }
        }

    /**
    * Say whether the stylesheet is schema-aware. By default a stylesheet
    * is not schema-aware. If it is not schema-aware, then any <code>xsl:import-schema</code>
    * declarations are ignored, and calls on functions such as <code>xs:date()</code> and
    * <code>xs:QName()</code> will fail.
    * @param schemaAware true if the stylesheet is to be schema-aware.
    */
        public bool SchemaAware {
            get { return jXsltCompiler.isSchemaAware(); }
            set{ jXsltCompiler.setSchemaAware(value); }
        }
    
    /**
     * Ask whether assertions are enabled.
     * @return true if assertions on xsl:assert instructions are to be
     * executed, false if they are to be ignored.
     */
        public Boolean AssertionsEnabled {
            get { return jXsltCompiler.isAssertionsEnabled(); }
            set { jXsltCompiler.setAssertionsEnabled(value); }
        }
    
    /**
     * Ask whether the stylesheet is relocatable
     * @return true if the stylesheet is to be relocatable, that is, if direct
     * references to system functions and templates are to be avoided so that the
     * resulting stylesheet can be moved to a different environment
     */
        public Boolean Relocatable {
            get{ return jXsltCompiler.isRelocatable();}
            set{ jXsltCompiler.setRelocatable(value); }
        }

        /**
         * Get the URI representing the edition of Saxon to be used for compiling the stylesheet
         * @return the URI specified as the target edition
         */
        public string TargetEdition {
            get {return jXsltCompiler.getTargetEdition();}
            set{ jXsltCompiler.setTargetEdition(value); }
        }

        /**
        * Set the XSLT language version to be used for the stylesheet.
        *
        * @param version must be "1.0" or "3.0
        */
        public string XsltLanguageVersion {
            get{ return jXsltCompiler.getXsltLanguageVersion(); }
            set{ jXsltCompiler.setXsltLanguageVersion(value); }
        }

        /**
        * Ask or say whether just-in-time compilation of stylesheets is enabled.
        *
        * @return true if just-in-time compilation is enabled
        */
        public bool JustInTimeCompilation {
            get{ return jXsltCompiler.isJustInTimeCompilation();}
            set{ jXsltCompiler.setJustInTimeCompilation(value); }
        }

        /// <summary>
        ///Set error reporter. This is a callback that is notified of all XSLT compilation errors.
        ///If an error is reported to the errorReporter, that does not in itself cause a failure
        ///in the compiler; it is always the responsibility of the caller to check the return
        ///status of the compilation to determine whether any errors occurred.
        ///</summary>
        /// <value>
        ///A <see cref="ErrorReporter"/>
        ///</value>
        public ErrorReporter ErrorReporter {
            get {
                return _errorReporter;
            }
            set {
                // The raw reporter is kept for the getter; the underlying compiler receives only a
                // wrapper around it.
                _errorReporter = value;
                jXsltCompiler.setErrorReporter(new ErrorReporterWrapper(value));
            }
        }

        /**
        * Compile a stylesheet supplied as a Stream
        *
        * @param input A stream containing the source text of the stylesheet. If the Stream is known
        * to be encoded in some standard encodings, Saxon will handle this appropriately: recognized encodings are UTF-8, UTF-16, and ISO-646 (the
        * last-named is taken to be equivalent to 7-bit US-ASCII). Otherwise, Saxon currently assumes UTF-8.
        * The base URI set on this compiler, if any, is used for resolving relative URIs in the stylesheet.
        * @return an {@link XsltExecutable} which represents the compiled stylesheet object
        * @throws SaxonApiException if the stylesheet contains static errors or cannot be read
        */
        public XsltExecutable Compile(Stream input)
        {
            // The compiler-level BaseUri, if set, becomes the system ID used to resolve relative
            // xsl:include, xsl:import and document() references. It is escaped first, so a path
            // containing spaces becomes a valid URI string. Without a BaseUri the stylesheet has
            // no base URI at all.
            StreamSource ss = new StreamSource(input);
            if (baseUri != null)
            {
                ss.setSystemId(Uri.EscapeUriString(baseUri.ToString()));
            }
            // InternalProcessor ties the executable back to the Processor that owns this compiler.
            // Every compile path below sets it before returning.
            return new XsltExecutable(jXsltCompiler.compile(ss)) { InternalProcessor = processor };
        }

        /**
         * Compile a stylesheet supplied as a {@link Stream}
         *
         * @param input A stream containing the source text of the stylesheet.
         *              If the Stream is known to be encoded in some standard encodings,
         *              Saxon will handle this appropriately:
         *              recognized encodings are UTF-8, UTF-16, and ISO-646
         *              (the last-named is taken to be equivalent to 7-bit US-ASCII).
         *              Otherwise, Saxon currently assumes UTF-8.
         * @param baseUri The base URI to be used for resolving relative
         *                URIs in the stylesheet, for example those appearing in
         *                xsl:import and xsl:include elements, and in the document()
         *                function. This parameter must not be null.
         * @return an {@link XsltExecutable} which represents the compiled stylesheet object
         * @throws SaxonApiException if the stylesheet contains static errors
         */
        public XsltExecutable Compile(Stream input, System.Uri baseUri)
        {
            // baseUri is dereferenced without a check, so null throws here. OriginalString is
            // passed unescaped, unlike the overloads that escape the compiler's BaseUri.
            StreamSource ss = new StreamSource(input, baseUri.OriginalString);
            return new XsltExecutable(jXsltCompiler.compile(ss)) { InternalProcessor = processor };
        }

        /**
         * Internal method
         *
         * @param input        - the stylesheet expressed as a Stream
         * @param theBaseUri   - the base URI of the stylesheet (optional)
         * @param closeStream  - set to true if the input Stream is to be closed after use. Otherwise there will be no way to close this Stream.
         * @return an XsltExecutable containing the compiled Stylesheet
         */
        internal XsltExecutable Compile(Stream input, string theBaseUri, bool closeStream)
        {
            // An explicit theBaseUri takes precedence over the compiler's BaseUri. If both are
            // null, the source has no system ID.
            StreamSource ss = new StreamSource(input);
            if(theBaseUri != null){
                ss.setSystemId(Uri.EscapeUriString(theBaseUri));
            }else if(baseUri != null){
                ss.setSystemId(Uri.EscapeUriString(baseUri.ToString()));
            }
            Saxon.Hej.s9api.XsltExecutable e = jXsltCompiler.compile(ss);
            // The stream is closed only after compile returns. An exception from compile
            // propagates before this point and leaves the stream open.
            if(closeStream){
                input.Close();
            }
            return new XsltExecutable(e){InternalProcessor = processor};
        }

        /**
         * Compile a package (a library of functions, templates, etc) supplied as a {@link Stream}
         *
         * @param input A Stream representing the source for the XSLT 3.0 package
         * @return an {@link XsltPackage} which represents a package
         * The source code of the package is supplied directly in the input stream.
         */
        public XsltPackage CompilePackage(Stream input)
        {
            // Same base URI rule as Compile(Stream): the compiler's BaseUri is escaped and used
            // only when set.
            StreamSource ss = new StreamSource(input);
            if (baseUri != null)
            {
                ss.setSystemId(Uri.EscapeUriString(baseUri.ToString()));
            }
            return new XsltPackage(processor, jXsltCompiler.compilePackage(ss));
            
        }
    

        /**
         * Compile a package (a library of functions, templates, etc) supplied as a {@link Stream}
         *
         * @param input An InputStream representing the source for the XSLT 3.0 package
         * @return an {@link XsltPackage} which represents a package
         * The source code of the package is supplied directly in the input stream
         */
        public XsltPackage CompilePackage(Stream input, Uri baseUri)
        {
            // baseUri must not be null. Its OriginalString is used as given, without escaping.
            StreamSource ss = new StreamSource(input, baseUri.OriginalString);
            return new XsltPackage(processor, jXsltCompiler.compilePackage(ss));
            
        }

        public void ImportPackage(XsltPackage thePackage){
            // This compares Processor instances by reference. A package built by a different
            // Processor is rejected even if the two are configured identically.
            if(thePackage.Processor != processor)
            {
                throw new SaxonApiException("The imported package and the XsltCompiler must belong to the same Processor");
            }
            // The package is registered under the name and version it already carries. Use the
            // three-argument overload to register it under different ones.
            GetUnderlyingCompilerInfo().getPackageLibrary().addPackage(thePackage.getUnderlyingPreparedPackage());
        }

        /// <summary>
        /// Import a package for compilation.
        /// The imported package will reference only those functions and variables that are exposed in the package with
        /// visibility <code>public</code> or <code>final</code>.
        /// </summary>
        /// <param name="thePackage"> the package to be imported </param>
        /// <param name="packageName"> the name of the package. If this is set to <code>null</code>, then the name will be taken
        ///  as the value of the <code>name</code> attribute in the package declaration in the XSLT source code.</param>
        /// <param name="version"> the version of the package If this is set to <code>null</code>, then the version will be taken
        ///  as the value of the <code>package-version</code> attribute in the package declaration in the XSLT source code.</param>
        public void ImportPackage(XsltPackage thePackage, String packageName, String version){
            // Same-Processor rule as the two-argument overload.
            if(thePackage.Processor != processor)
            {
                throw new SaxonApiException("The imported package and the XsltCompiler must belong to the same Processor");
            }
            try {
			    Saxon.Hej.trans.packages.PackageDetails details = new Saxon.Hej.trans.packages.PackageDetails();
                // A null name or version falls back to the value declared on the package itself.
                // Supplying only one of them still keeps the declared value for the other.
                if (packageName == null) {
                    packageName = thePackage.PackageName;
                }
                if (version == null) {
                    version = thePackage.Version;
                }
                details.nameAndVersion = new Saxon.Hej.trans.packages.VersionedPackageName(
                        packageName, version);
                details.loadedPackage = thePackage.getUnderlyingPreparedPackage();
                this.jXsltCompiler.getUnderlyingCompilerInfo().getPackageLibrary().addPackage(details);
            } catch (SaxonApiException){
                throw;
            } catch (Exception e) {
                throw new SaxonApiException(e);
            }
        }
        
        /// <summary>
        /// Load a library package from the given location.
        /// </summary>
        /// <param name="location">the location of the package</param>
        /// <returns>the loaded package</returns>
        /// <exception cref="SaxonApiException"></exception>
        public XsltPackage LoadLibraryPackage(Uri location){
            Saxon.Hej.s9api.XsltPackage pkg = jXsltCompiler.loadLibraryPackage(location);
            return new XsltPackage(processor, pkg);
        }

        /// <summary>
        /// Load a package from the given location and link it into an executable.
        /// </summary>
        /// <param name="location">the location of the package</param>
        /// <returns>the linked executable</returns>
        /// <exception cref="SaxonApiException"></exception>
        public XsltExecutable LoadExecutablePackage(Uri location){
            XsltPackage pkg = LoadLibraryPackage(location);
            // Link() yields an executable without the owning Processor attached, so it is set
            // here, as every Compile overload does.
            XsltExecutable exec = pkg.Link();
            exec.InternalProcessor = processor;
            return exec;
        }


	    /// <summary>
	    /// Returns object representing all the underlying features of XSLT compiler
	    ///  It may provide access to additional features that are not available in the s9api interface,     
	    ///  or to features in implementation classes that are volatile and subject to change
	    /// </summary>
	    /// <returns>the CompilerInfo</returns>
	    public Saxon.Hej.trans.CompilerInfo GetUnderlyingCompilerInfo() {
		   return jXsltCompiler.getUnderlyingCompilerInfo();
	    }

        private Saxon.Hej.s9api.XsltCompiler Implementation{
            get{ return jXsltCompiler; }
        }


        /**
        * Supply the value to be used for a global parameter in the compiled stylesheet. The parameter
        * becomes available for use once the stylesheet has been loaded. If a value is supplied for a
        * parameter that is not declared in the stylesheet, the value is ignored (no error is reported).
        * This is to allow the same set of parameters to be used for executing different transformations
        * that use different stylesheets.
        *
        * <p>The value can also be set to null, which has the effect of clearing the supplied value.</p>
        *
        * @param name  The name of the static parameter
        * @param value The value of the static parameter, or null to clear a previously supplied value.
        */
        public void SetParameter(QName name, XdmValue value)
        {
        // Passing null clears a value. The underlying compiler is told only when the name was
        // recorded in variableList; an unknown name with null is a no-op.
        if (value == null) {
            if (variableList.ContainsKey(name))
            {
                variableList.Remove(name);
                jXsltCompiler.getUnderlyingCompilerInfo().setParameter(name.GetStructuredQName(), null);
            }
        } else {
            // A repeated name replaces the earlier value in both variableList and the underlying
            // compiler info.
            variableList[name] = value;
            jXsltCompiler.getUnderlyingCompilerInfo().setParameter(name.GetStructuredQName(), value.value);
        }
    }

        /**
         * Clear all parameters that were set previously
         */
    
    public void ClearParameters() {
        jXsltCompiler.clearParameters();
    }
    
    /**
    * Ask whether the XsltCompiler performs only those checks that are mandated by the XSLT
    * Recommendation, omitting other checks that are recommended but not mandated (notably
    * detection of circularities between global variables)
    * @return  true if fast compilation is enabled
    */

    public bool FastCompilation {
        get{ return jXsltCompiler.isFastCompilation(); }
        set{ jXsltCompiler.setFastCompilation(value); }
    }

        /**
        * Compile a stylesheet supplied as a TextReader
        *
        * @param input A TextReader reading the source text of the stylesheet.
        * @return an {@link XsltExecutable} which represents the compiled stylesheet object
        * @throws SaxonApiException if the stylesheet contains static errors
        * The base URI of the stylesheet (used for resolving any relative
        *                URIs appearing within the stylesheet, for example in xsl:include and xsl:import elements)
        *                will be the base URI set on this compiler, if any.
        */
        public XsltExecutable Compile(TextReader input)
        {
            StreamSource ss = new StreamSource(input);
            if (baseUri != null)
            {
                ss.setSystemId(Uri.EscapeUriString(baseUri.ToString()));
            }
            return new XsltExecutable(jXsltCompiler.compile(ss)) { InternalProcessor = processor };
        }

    
        /**
         * Compile a stylesheet from supplied Uri's.
         *
         * @param Uri A Uri identifying the location of the source text of the stylesheet.
         * @return an {@link XsltExecutable} which represents the compiled stylesheet object. The base URI
         * of the resulting executable is the base URI of the principal stylesheet module.
         * @throws SaxonApiException if the stylesheet contains static errors or if the URI cannot be dereferenced
         * <p>If a stylesheet module resolver has been set, it is used to obtain the stylesheet, which may be
         * returned as a text resource, an XmlReader resource, or a node.</p>
         */
        public XsltExecutable Compile(Uri uri)
        {
            XsltExecutable exec;
            ResourceRequest request = new ResourceRequest() { Uri = uri, Nature = NamespaceConstant.XSLT };
            // With no StylesheetModuleResolver set, the URI is dereferenced directly. The URI
            // itself then serves as the base URI, and the compiler's BaseUri is not used.
            if(resourceResolver == null) 
            {
                Saxon.Ejavax.xml.transform.stream.StreamSource ss =
                        new Saxon.Ejavax.xml.transform.stream.StreamSource(uri.ToString());
                        exec = new XsltExecutable(jXsltCompiler.compile(ss));
            } else {
                // Each shape the resolver may return is compiled through the matching overload. An
                // item that is not a node raises ArgumentException.
                IResource resource = resourceResolver.Invoke(request);
                if(resource is TextResource)
                {
                    TextResource t = (TextResource)resource;
                    if(t.hasStream())
                    {
                        // The requested URI becomes the base URI of the stylesheet. The stream is
                        // closed after compilation because the resolver's caller has no other
                        // handle on it.
                        exec = Compile(t.InputStream, uri.ToString(), true);

                    }else{
                        // recover in this case, for backwards compatibility
                        exec = Compile(t.TextReader);
                    }
                }else if (resource is XmlReaderResource){
                    // The base URI then comes from the reader, or from the compiler's BaseUri if
                    // the reader has none. The overload throws if both are missing.
                    exec = Compile(((XmlReaderResource)resource).XmlReader);
                }else{
                    if(resource.GetXdmItem() is XdmNode){
                        exec = Compile((XdmNode) resource.GetXdmItem());
                    }else{
                        throw new ArgumentException("Invalid type of result from URI resolver");
                    }
                }
            }
            // The directly-dereferenced path does not attach the Processor, so it is set here for
            // all branches.
            exec.InternalProcessor = processor;
            return exec;
        }

        /**
        * Compile a stylesheet supplied as an XmlReader
        *
        * @param reader   the XmlReader from which the source document can be read
        *
        * @return an {@link XsltExecutable} which represents the compiled stylesheet object
        * @throws SaxonApiException if the stylesheet contains static errors
        */
        public XsltExecutable Compile(XmlReader reader)
        {
            System.Impl.Helpers.DotNetPullProvider provider = new System.Impl.Helpers.DotNetPullProvider(reader);
            Saxon.Hej.@event.PipelineConfiguration pipe = processor.Implementation.makePipelineConfiguration();
            provider.setPipelineConfiguration(pipe);
            Saxon.Hej.pull.PullSource source = new Saxon.Hej.pull.PullSource(provider);
            // The reader's own BaseURI wins over the compiler's BaseUri. The compiler's value is
            // consulted only when the reader reports null or an empty string.
            String baseURI = reader.BaseURI;
            if (string.IsNullOrEmpty(baseURI))
            {
                // Reader doesn't know it's Uri; try the default baseUri
                if (baseUri == null)
                {
                    // Compilation needs some base URI. With neither the reader's nor the
                    // compiler's available, this throws before any parsing happens.
                    throw new System.ArgumentNullException("BaseUri");
                }
                else {
                    baseURI = Uri.EscapeUriString(baseUri.ToString());
                    // Set the Uri back into the reader (unfortunately not all readers implement XmlReader.BaseURI),
                    // so it is available for error reporting
                    provider.setBaseURI(baseURI);
                }
            }
            // After this point baseURI is never empty: either the reader supplied it or it was
            // copied from the compiler.
            source.setSystemId(baseURI);
            
            return new XsltExecutable(jXsltCompiler.compile(source)) {InternalProcessor = processor};
        }

    /**
        * Compile an XSLT stylesheet supplied as a tree in the form of a <code>XdmNode</code> object.
        *
        * @param node - notionally a document or element node representing an XSLT stylesheet module.
        * If the node is a document node, any children of the document node that are ignorable
        * whitespace text nodes are ignored.
        * @return an {@link XsltExecutable} which represents the compiled stylesheet object
        * @throws SaxonApiException if the stylesheet contains static errors
        * Note that the implementation assumes that the supplied node is part of a tree that is
        * eligible to be modified. In general, the tree from which the compilation inputs are taken
        * does not contain any location information, and this cam cause information to be lost in
        * error reporting.
        */
        public XsltExecutable Compile(XdmNode node)
        {
            // The node's tree is compiled directly rather than reparsed. Base URI and location
            // details therefore come from the node itself.
            return new XsltExecutable(
                jXsltCompiler.compile(node.Implementation.asActiveSource())
                ) { InternalProcessor = processor };
        }


        /**
        * Compile an XSLT stylesheet referenced by a specific URI within an XML source document
        * with an appropriate xml-stylesheet processing instruction. This form is not supported:
        * the method always throws an ArgumentException.
        *
        * @param uri The URI of the stylesheet as specified in the href pseudo-attribute of
        *            the xml-stylesheet processing instruction in the source document.
        * @param media the desired media attribute value
        * @return never returns normally
        */

        public XsltExecutable CompileAssociatedStylesheet(Uri uri, String media)
        {
            throw new System.ArgumentException("Invalid type of result from XmlResolver.GetEntity: ");
        }
    
        /**
        * Compile a stylesheet from an in-memory document with an
        * xml-stylesheet processing-instruction. The source document must contain an
        * xml-stylesheet processing instruction in the form:
        * <pre class="pre">
        * &lt;?xml-stylesheet type="application/xml+xslt" href="... uri ... "?>
        * </pre>
        * By this means, the uri of the stylesheet can be spefied within the source
        * document itself.
        *
        * @param source the XdmNode representing the XML source document with the embedded xml-stylesheet
        * processing instruction.
        * @return an {@link XsltExecutable} which represents the compiled stylesheet object, suitably
        * initialized so that the base URI is the URI of the document node representing the source document.
        * @throws SaxonApiException if no xml-stylesheet processing instruction is found
        */

        public XsltExecutable CompileAssociatedStylesheet(XdmNode source)
        {
            // In the Java implementation, a lot of this work is done by the JAXP TransformerFactory.
            // But JAXP is not available in .NET, and the TransformerFactory is not available to the API

            if (source == null || source.NodeKind != XdmNodeKind.Document)
            {
                throw new System.ArgumentException("Source must be a document node");
            }
            // Only the first xml-stylesheet instruction among the document node's children is
            // used. Every branch in the loop body returns or throws on the first iteration.
            var stylesheetPIs = source.Children(Predicates.AllOf(Predicates.IsProcessingInstruction(), Predicates.HasName("", "xml-stylesheet")));
            foreach (XdmNode pi in stylesheetPIs)
            {
                string data = Saxon.Impl.Helpers.ProcInstParser.getPseudoAttribute(pi.StringValue, "href");



                if (data == null)
                {
                  throw new SaxonApiException("xml-stylesheet processing instruction has no @href attribute");
                } else {
                    // Meaning of the '#' position in href: 0 means a same-document fragment, e.g.
                    // "#s1" gives id "s1". A value above 0, e.g. "a.xsl#s1", is a fragment in
                    // another document. -1 means a plain URI.
                    int hash = data.LastIndexOf('#');                
                    if (hash == 0)
                    {
                        // The URL points to a embedded stylesheet within this document

                        if (data.Length == 1)
                        {
                            // A bare "#" would give an empty id, so it is rejected before lookup.
                            throw new SaxonApiException("Relative URI of '#' is invalid");
                        }
                        string id = data.Substring(1);
					
					    // try searching for an element with this id

                        Saxon.Hej.om.NodeInfo selectedNode = ((Saxon.Hej.om.NodeInfo)source.value).getTreeInfo().selectID(id, true);
                        XdmNode node = null;

                        // When the ID lookup finds nothing, this falls back to scanning every
                        // descendant. The scan is for an xsl:stylesheet or xsl:transform element
                        // whose unprefixed id attribute equals the fragment.
                        if (selectedNode == null)
                        {
                            // not found using the id attribute; so search for an XSLT node with the named id in the default namespace.

                            QName qid = new QName("", "id");
                            var candidates = source.EnumerateAxis(XdmAxis.Descendant);
                            while (candidates.MoveNext())
                            {
                                XdmNode candidate = candidates.Current;
                                if (candidate.NodeKind == XdmNodeKind.Element && candidate.NodeName.Uri == NamespaceConstant.XSLT)
                                {
                                    if ((candidate.NodeName.LocalName == "stylesheet" || candidate.NodeName.LocalName == "transform") &&
                                        candidate.GetAttributeValue(qid) == id)
                                    {
                                        // The scan does not stop at a match. If several elements
                                        // qualify, the last one in document order is used.
                                        node = candidate;
                                    }
                                }
                            }

                        } else {
                            node = (XdmNode) XdmValue.Wrap(selectedNode);

                        }
                        
                        if (node == null)
                        {
                            throw new SaxonApiException("No element with id='" + id + "' found");
                        } 
                        else 
                        {
                            return Compile(node);
                        }
                    } else if (hash > 0) {
                        // not supported: href refers to a stylesheet in a different document
                        throw new System.NotImplementedException("href cannot identify an embedded stylesheet in a different document");
                    }
                    else 
                    {
                        // A relative href is resolved against the processing instruction's own
                        // base URI, not the compiler's BaseUri. Compilation then goes through
                        // Compile(Uri), so any StylesheetModuleResolver applies.
                        Uri href = new Uri(pi.BaseUri, data);
                        return Compile(href);
                    }
                }
            }
            // no applicable xml-stylesheet PI found
            throw new SaxonApiException("xml-stylesheet processing instruction not found");
        }     
    }
}
