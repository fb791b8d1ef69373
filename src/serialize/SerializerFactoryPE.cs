using System;
using System.Collections.Generic;
using Saxon.Api;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.serialize;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Impl.Helpers;
using EventReceiver = Saxon.Hej.@event.Receiver;
using Comparer = System.Collections.Generic.Comparer<Saxon.Hej.value.AtomicValue>;
using Configuration = Saxon.Hej.Configuration;
using PipelineConfiguration = Saxon.Hej.@event.PipelineConfiguration;
using SequenceReceiver = Saxon.Hej.@event.SequenceReceiver;
using ProxyReceiver = Saxon.Hej.@event.ProxyReceiver;
using PreparedStylesheet = Saxon.Hej.PreparedStylesheet;
using ResolveURI = Saxon.Hej.functions.ResolveURI;
using DirectResourceResolver = Saxon.Callbacks.DirectResourceResolver;
using ProfessionalConfiguration = Saxon.Eej.config.ProfessionalConfiguration;
using ActiveSourceImpl = Saxon.Hej.style.ActiveSourceImpl;
using CharactersFn = Saxon.Eej.functions.extfn.CharactersFn;
using NodeName = Saxon.Hej.om.NodeName;
using Receiver = Saxon.Hej.@event.Receiver;
using SequenceNormalizerWithSpaceSeparator = Saxon.Hej.@event.SequenceNormalizerWithSpaceSeparator;
using TransformerReceiver = Saxon.Hej.@event.TransformerReceiver;
using Whitespace = Saxon.Hej.value.Whitespace;

namespace Saxon.Eej.serialize
{
    /// <summary>
    /// The SerializerFactory is responsible for taking a serialization pipeline
    /// configuration in the form of a set of externally supplied properties
    /// and creating a push pipeline to implement that configuration.
    /// </summary>

    public class SerializerFactoryPE : SerializerFactory
    {

        /// <summary>
        /// Requires the professional configuration type, so this factory is only built where that
        /// configuration is in use.
        /// </summary>
        public SerializerFactoryPE(ProfessionalConfiguration config) : base(config)
        {
        }

        /// <summary>
        /// Create the default Receiver at the end of the output pipeline. The method is called
        /// when there is no xsl:output element in the stylesheet. This method is responsible
        /// for allocating a serializer that will accept a SAX 2 ConentHandler event stream.
        /// </summary>
        /// <param name="method">The serialization method, "xml", "html",etc, or a
        /// prefixed value such as Q{http://saxon.sf.net/}trace</param>
        /// <param name="serProps">the serialization properties</param>
        /// <param name="pipe">Configuration information that may be needed to construct the pipeline</param>
        /// <param name="characterMapExpander">a CharacterMapIndex object if character mapping is
        /// in use, or null otherwise</param>
        /// <param name="normalizer">null if no additional Receiver is needed to normalize the event
        /// stream into XML-conformant form; otherwise this MUST be a normalizer suitable for the
        /// selected output method. Note that the returned pipeline must include a normalizer if one
        /// is supplied to this method.</param>
        /// <param name="expandedResult">the expandedResult argument contains the StreamResult in expanded form, that is, the
        /// object model used internally by Saxon to represent the output destination. This is supplied as well as the
        /// original result form, for the convenience of implementations of this method, because Saxon needs to know
        /// the expanded state of the result to decide on the serializer implementation to be used. If for example
        /// the result is supplied as a URI in System ID form, the expanded result will contain the Java
        /// type of OutputStream or Writer appropriate for that URI</param>
        /// <param name="result">the Result object that indentifies the output destination</param>
        /// <returns>the SequenceReceiver that will do the serialization,
        /// configured according to the properties in the serialization properties object.
        /// This must be a valid Receiver, not null.</returns>
        protected internal override SequenceReceiver createSaxonSerializationMethod(String method,
                                                                        SerializationProperties serProps,
                                                                        PipelineConfiguration pipe,
                                                                        CharacterMapExpander characterMapExpander,
                                                                        ProxyReceiver normalizer,
                                                                        ExpandedStreamResult expandedResult,
                                                                        Result result)
        {
            // This property object is changed below (omit-xml-declaration is forced to "yes")
            // before it is handed to the emitter.
            Properties properties = serProps.getProperties();
            // The licence is checked before the method name is examined, so an unlicensed
            // configuration fails here even for a method name that would otherwise be reported as
            // unknown.
            pipe.getConfiguration().checkLicensedFeature(Configuration.LicenseFeature.PROFESSIONAL_EDITION, "custom serialization", -1);
            if ("Q{http://saxon.sf.net/}xquery".Equals(method))
            {
                XMLEmitter emitter = new XQueryEmitter();
                emitter.setPipelineConfiguration(pipe);
                // A UnicodeWriterResult supplies its own writer, and closing is left to its owner.
                // Otherwise the writer comes from the expanded result, which also decides whether
                // the emitter must close it.
                if (result is UnicodeWriterResult)
                {
                    emitter.setUnicodeWriter(((UnicodeWriterResult)result).getUnicodeWriter());
                }
                else
                {
                    emitter.setUnicodeWriter(expandedResult.obtainUnicodeWriter());
                    emitter.setMustClose(expandedResult.isMustCloseAfterUse());
                }
                // None of the Saxon-specific methods writes an XML declaration, whatever the
                // stylesheet requested.
                properties.setProperty(OutputKeys.OMIT_XML_DECLARATION, "yes");
                emitter.setOutputProperties(properties);

                // Unlike the other methods here, this emitter is wrapped by createXMLSerializer,
                // so the usual XML pipeline stages sit in front of it.
                return createXMLSerializer(emitter, serProps);


            }
            else if ("Q{http://saxon.sf.net/}base64Binary".Equals(method))
            {
                // The result is cast to StreamResult, so any other Result type with this method
                // fails with an InvalidCastException.
                Base64BinaryEmitter emitter = new Base64BinaryEmitter((StreamResult)result, pipe);
                properties.setProperty(OutputKeys.OMIT_XML_DECLARATION, "yes");
                emitter.setOutputProperties(properties);
                return emitter;
            }
            else if ("Q{http://saxon.sf.net/}hexBinary".Equals(method))
            {
                HexBinaryEmitter emitter = new HexBinaryEmitter((StreamResult)result, pipe);
                emitter.setPipelineConfiguration(pipe);
                properties.setProperty(OutputKeys.OMIT_XML_DECLARATION, "yes");
                emitter.setOutputProperties(properties);
                return emitter;

            }
            else if ("Q{http://saxon.sf.net/}xml-to-json".Equals(method))
            {
                // The xml-to-json method writes through a plain text emitter and follows the same
                // writer ownership rule as the xquery method.
                Emitter emitter = new TEXTEmitter();
                emitter.setPipelineConfiguration(pipe);
                if (result is UnicodeWriterResult)
                {
                    emitter.setUnicodeWriter(((UnicodeWriterResult)result).getUnicodeWriter());
                }
                else
                {
                    emitter.setUnicodeWriter(expandedResult.obtainUnicodeWriter());
                    emitter.setMustClose(expandedResult.isMustCloseAfterUse());
                }
                properties.setProperty(OutputKeys.OMIT_XML_DECLARATION, "yes");
                emitter.setOutputProperties(properties);
                return emitter;

            }
            else
            {
                // Reached for any other method name passed to this factory, reported with code
                // SXCH0004.
                var err = new XPathException("Unknown serialization method " + method);
                err.setErrorCode("SXCH0004");
                throw err;
            }

        }


        /**
         * Create an HTML indenter
         *
         * @param next             the next receiver in the chain
         * @param outputProperties the serialization properties
         */
        protected internal override ProxyReceiver newHTMLIndenter(EventReceiver next, Properties outputProperties)
        {
            var x = new HTMLIndenterPE(next, "html");
            x.setOutputProperties(outputProperties);
            return x;
        }

        /**
         * Create an XHTML indenter
         *
         * @param next             the next receiver in the chain
         * @param outputProperties the serialization properties
         */
        protected internal override ProxyReceiver newXHTMLIndenter(EventReceiver next, Properties outputProperties)

        {
            // An html-version beginning with "5", such as "5" or "5.0", selects XHTML5 indenting.
            // A missing value or any other version keeps "xhtml".
            String version = "xhtml";
            String property = outputProperties.getProperty(SaxonOutputKeys.HTML_VERSION);
            if (property != null && property.StartsWith("5"))
            {
                version = "xhtml5";
            }
            var x = new HTMLIndenterPE(next, version);
            x.setOutputProperties(outputProperties);
            return x;
        }

        /**
         * Create an XML indenter
         *
         * @param next             the next receiver in the chain
         * @param outputProperties the serialization properties
         */
        protected internal override ProxyReceiver newXMLIndenter(XMLEmitter next, Properties outputProperties)

        {

            // With saxon:canonical="yes", no indentation is applied and indent-spaces and
            // line-length are ignored; only OuterNewlineInserter is placed in front of the
            // emitter.
            if ("yes".Equals(outputProperties.getProperty("{http://saxon.sf.net/}canonical")))
            {
                return new OuterNewlineInserter(next);
            }
            else
            {
                var x = new XMLIndenterPE(next);
                x.setOutputProperties(outputProperties);
                return x;
            }
        }

        /**
         * Create an XML emitter
         *
         * @param properties the serialization properties
         */
        protected internal override Emitter newXMLEmitter(Properties properties)
        {
            var emitter = new XMLEmitter();
            // Only an exact "decimal" (after trimming) changes the generator here. Any other
            // value, including a value with a semicolon, leaves the emitter's default. The xml
            // method does not go through setCharacterRepresention, so entity and escape-non-ASCII
            // settings are not applied to it.
            String characterRepresentation = properties.getProperty("{http://saxon.sf.net/}character-representation");
            characterRepresentation = Whitespace.trim(characterRepresentation);
            if ("decimal".Equals(characterRepresentation))
            {
                emitter.setCharacterReferenceGenerator(
                    DecimalCharacterReferenceGenerator.THE_INSTANCE);
            }
            return emitter;
        }

        /**
         * Create an HTML emitter
         *
         * @param properties the serialization properties
         */
        protected internal override Emitter newHTMLEmitter(Properties properties)
        {
            HTMLEmitter emitter;
            if (SaxonOutputKeys.isHtmlVersion5(properties))
            {
                emitter = new HTML50Emitter();
            }
            else
            {
                emitter = new HTML40Emitter();
            }

            setCharacterRepresention(emitter, properties);

            return emitter;
        }

        /**
         * Create an AttributeSorter: this is a ProxyReceiver that sorts attributes into
         * alphabetical order, as an aid to canonicalization
         */

        protected internal override ProxyReceiver newAttributeSorter(EventReceiver next, Properties outputProperties)
        {
            var x = new AttributeSorter(next);
            x.setOutputProperties(outputProperties);
            return x;
        }

        /**
         * Namespace sorting is not applied: the next receiver is returned unchanged
         */

        protected internal override EventReceiver newNamespaceSorter(EventReceiver next, Properties outputProperties)
        {
            return next;
        }


        /**
         * Determine how non-ASCII characters are to be represented in the output,
         * by setting the appropriate Generator and escaping options into the XMLEmitter
         *
         * @param emitter    the XML emitter
         * @param properties the serialization properties, including non-standard properties
         */
        private void setCharacterRepresention(XMLEmitter emitter, Properties properties)
        {
            String rep = properties.getProperty("{http://saxon.sf.net/}character-representation");
            // When the property is absent the emitter keeps its default escaping and generator.
            if (rep != null)
            {
                // syntax is x ';' y
                // where x is native | decimal | hex, or a comma-separated list of equivalences
                // and y is decimal | hex (default hex)
                String firstPart;
                String secondPart;
                int semicolon = rep.IndexOf(';');
                // Without a semicolon both parts take the same value. For example, "decimal" gives
                // decimal references, and "entity" selects HTMLEntityReferenceGenerator.HEX
                // because the second part is not "decimal".
                if (semicolon < 0)
                {
                    firstPart = Whitespace.trim(rep);
                    secondPart = firstPart;
                }
                else
                {

                    firstPart = Whitespace.trim(rep.Substring(0, semicolon));
                    secondPart = Whitespace.trim(rep.Substring(semicolon + 1));
                }

                // The second part only matters when the first part is "entity", so "entity;native"
                // is treated as "entity;entity" and picks the HEX variant.
                if ("native".Equals(secondPart))
                {
                    secondPart = "entity"; // for backwards compatibility, native = entity
                }

                // A first part of "native" leaves non-ASCII characters unescaped and the generator
                // unchanged.
                if (!"native".Equals(firstPart))
                {
                    emitter.setEscapeNonAscii(true);
                    if ("entity".Equals(firstPart))
                    {
                        if ("decimal".Equals(secondPart))
                        {
                            emitter.setCharacterReferenceGenerator(
                                HTMLEntityReferenceGenerator.DECIMAL);
                        }
                        else
                        {
                            emitter.setCharacterReferenceGenerator(
                                HTMLEntityReferenceGenerator.HEX);
                        }
                    }
                    else if ("decimal".Equals(firstPart))

                    {
                        emitter.setCharacterReferenceGenerator(
                            DecimalCharacterReferenceGenerator.THE_INSTANCE);
                    }
                    else
                    {
                        // Any first part other than native, entity or decimal, including "hex" or
                        // an unrecognised word, ends up with hexadecimal references.
                        emitter.setCharacterReferenceGenerator(
                            HexCharacterReferenceGenerator.THE_INSTANCE);
                    }
                }
            }
        }

        /**
         * Create an XHTML emitter
         *
         * @param properties the serialization properties
         */
        protected internal override Emitter newXHTMLEmitter(Properties properties)
        {
            XMLEmitter emitter;

            if (!SaxonOutputKeys.isXhtmlHtmlVersion5(properties))
            {
                emitter = new XHTML1Emitter();
            }
            else
            {
                emitter = new XHTML5Emitter();
            }

            setCharacterRepresention(emitter, properties);

            return emitter;
        }

        /**
         * Add a filter to the text output method pipeline that decodes binary content
         * when binary recognition is requested
         *
         * @param next       the next receiver in the chain
         * @param properties the serialization properties
         */
        public override EventReceiver addTextOutputFilter(EventReceiver next, Properties properties)
        {
            // Only a property value equal to "yes" inserts the binary decoder; otherwise the text
            // pipeline is returned unchanged.
            if ("yes".Equals(properties.getProperty("{http://saxon.sf.net/}recognize-binary")))
            {
                return new BinaryTextDecoder(next, properties);
            }
            return next;
        }

        /**
         * Get a pipeline that feeds the output into the next stylesheet in a chain
         *
         * @param pipe    the pipeline configuration
         * @param href    the relative URI of the next stylesheet
         * @param baseURI the base URI against which href is resolved, or null
         * @param result  the destination for the output of the next stylesheet
         * @return the receiver that accepts the input to the next stylesheet
         */
        public override SequenceReceiver prepareNextStylesheet(PipelineConfiguration pipe, String href, String baseURI, Result result)
        {
            Configuration config = pipe.getConfiguration();
            // Chaining is a licensed feature and is checked before any resolution or compilation.
            config.checkLicensedFeature(Configuration.LicenseFeature.PROFESSIONAL_EDITION, "saxon:next-in-chain", -1);
            PreparedStylesheet executable = (PreparedStylesheet)pipe.getController().getExecutable();
            // Compiled stylesheets are cached on the current executable, keyed by href and
            // baseURI, so repeated chaining to the same target compiles only once per executable.
            PreparedStylesheet nextStylesheet = executable.getCachedStylesheet(href, baseURI);
            if (nextStylesheet == null)
            {
                Source source = null;
                try
                {
                    JJ_ResourceRequest request = new JJ_ResourceRequest();
                    request.relativeUri = href;
                    try
                    {
                        // With no base URI the href is used as given. Otherwise it is resolved
                        // against the base, and both forms are put on the request.
                        if (baseURI == null)
                        {
                            request.uri = href;
                        }
                        else
                        {
                            request.baseUri = baseURI;
                            request.uri = ResolveURI.makeAbsolute(href, baseURI).ToString();
                        }
                    }
                    catch (UriFormatException e)
                    {
                        throw new XPathException("Cannot resolve URI supplied for next-in-chain", e);
                    }
                    // The resolvers are passed in order: the configured resolver first, then
                    // DirectResourceResolver.
                    source = request.resolve(new JJ_ResourceResolver[] { config.getResourceResolver(), new DirectResourceResolver(config) });
                }
                catch (TransformerException e)
                {
                    // Resolution failures are rethrown as XPathException so callers see a single
                    // exception type.
                    throw XPathException.makeXPathException(e);
                }

                // The compiler takes the configuration's default XSLT settings plus its bytecode,
                // target edition and JIT choices, not the settings of the calling stylesheet.
                CompilerInfo compilerInfo = new CompilerInfo(config.getDefaultXsltCompilerInfo());
                compilerInfo.setGenerateByteCode(config.isGenerateByteCode(HostLanguage.XSLT));
                compilerInfo.setTargetEdition(config.getEditionCode());
                compilerInfo.setJustInTimeCompilation(config.isJITEnabled());

                nextStylesheet = Saxon.Hej.style.Compilation.compileSingletonPackage(config, compilerInfo, source);

                executable.putCachedStylesheet(href, baseURI, nextStylesheet);
            }

            // The final destination uses the next stylesheet's own declared serialization
            // properties, not those of the current output.
            EventReceiver destination = nextStylesheet.getConfiguration().getSerializerFactory()
                .getReceiver(result, nextStylesheet.getDeclaredSerializationProperties(), pipe);
            XsltController controller = nextStylesheet.newController();
            TransformerReceiver transformerReceiver = new TransformerReceiver(controller);
            // The controller starts with an empty GlobalParameterSet, so no stylesheet parameters
            // are passed along the chain.
            controller.initializeController(new GlobalParameterSet());
            transformerReceiver.setSystemId(pipe.getController().getBaseOutputURI());
            // The pipeline configuration is copied, so the next transformation does not share the
            // caller's instance.
            transformerReceiver.setPipelineConfiguration(new PipelineConfiguration(pipe));
            transformerReceiver.setDestination(destination);
            return new SequenceNormalizerWithSpaceSeparator(transformerReceiver);
        }

        /// <summary>
        /// Properties in the Saxon namespace are validated here; all others go to the base check. A
        /// null value skips every check for a known Saxon key, but an unknown Saxon key always
        /// fails.
        /// </summary>
        public override String checkOutputProperty(String key, String value)
        {
            if (key.StartsWith("{http://saxon.sf.net/}"))
            {
                switch (key)
                {

                    // These two keys are accepted with any value and without a licence check.
                    case "{http://saxon.sf.net/}stylesheet-version":
                    case "{http://saxon.sf.net/}parameter-document-base-uri":
                        break;
                    // These must be yes or no (the value is replaced by the checkYesOrNo result)
                    // but need no licence.
                    case "{http://saxon.sf.net/}unfailing":
                    case "{http://saxon.sf.net/}supply-source-locator":
                        if (value != null)
                        {
                            value = checkYesOrNo(key, value);
                        }
                        break;
                    // These need the professional licence; their values are not checked here.
                    case "{http://saxon.sf.net/}next-in-chain":
                    case "{http://saxon.sf.net/}next-in-chain-base-uri":
                    case "{http://saxon.sf.net/}character-representation":
                    case "{http://saxon.sf.net/}property-order":
                    case "{http://saxon.sf.net/}newline":
                    case "{http://saxon.sf.net/}internal-dtd-subset":
                        if (value != null)
                        {
                            checkExtensions(key);
                        }
                        break;
                    // This is a list of EQNames in which "*" is allowed, and the value is replaced
                    // by the checked form.
                    case "{http://saxon.sf.net/}attribute-order":
                        if (value != null)
                        {
                            checkExtensions(key);
                            value = checkListOfEQNamesAllowingStar(key, value);
                        }
                        break;
                    // This is a list of EQNames without "*". The check result is discarded, so the
                    // value is returned as supplied.
                    case "{http://saxon.sf.net/}double-space":
                        if (value != null)
                        {
                            checkExtensions(key);
                            checkListOfEQNames(key, value);
                        }
                        break;
                    case "{http://saxon.sf.net/}canonical":
                    case "{http://saxon.sf.net/}require-well-formed":
                    case "{http://saxon.sf.net/}recognize-binary":
                    case "{http://saxon.sf.net/}wrap-result-sequence":
                    case "{http://saxon.sf.net/}single-quotes":
                        if (value != null)
                        {
                            checkExtensions(key);
                            value = checkYesOrNo(key, value);
                        }
                        break;
                    // These must be non-negative integers; XMLIndenterPE parses them later.
                    case "{http://saxon.sf.net/}indent-spaces":
                    case "{http://saxon.sf.net/}line-length":
                        if (value != null)
                        {
                            checkExtensions(key);
                            checkNonNegativeInteger(key, value);
                        }
                        break;
                    // An unrecognised key in the Saxon namespace is a static error, XQST0109.
                    default:
                        throw new XPathException("Unknown serialization parameter " + Err.wrap(key), "XQST0109");
                }
            }
            else
            {
                value = base.checkOutputProperty(key, value);
            }
            return value;
        }

        /**
         * Check that a serialization extension is available in this environment
         * @param key the serialization property name
         * @throws XPathException
         */

        protected internal override void checkExtensions(String key)
        {
            // The key is appended to the feature name so that a licence failure names the specific
            // property.
            getConfiguration().checkLicensedFeature(Configuration.LicenseFeature.PROFESSIONAL_EDITION, "custom serialization " + key, -1);
        }




        /**
         * Get the comparer for ordering property names according to the given property order string
         *
         * @param propertyOrder The whitespace-separated list of property names; "*" stands for all
         *                      properties not listed.
         * @return the sorter (a comparator).
         */
        protected internal override Comparer getPropertySorter(String propertyOrder)
        {
            // Worked example: "a b * c" gives a=0, b=1, c=10000002. Names before "*" sort ahead of
            // unlisted names, which compare as MIDDLE_GROUND, and names after "*" sort after them.
            // Without "*", every unlisted name sorts after all listed ones.
            IDictionary<String, int> knownKeys = new Dictionary<String, int>();
            int position = 0;
            StringTokenizer st = new StringTokenizer(propertyOrder, " \t\n\r", false);
            while (st.hasMoreTokens())
            {
                String name = st.nextToken();
                if (name.Equals("*"))
                {
                    // Each "*" raises all later positions by MIDDLE_GROUND. The ordering therefore
                    // holds only while fewer than that many names precede it.
                    position += PropertyComparator.MIDDLE_GROUND;
                }
                else
                {
                    MapUtils.Put(knownKeys, name, position++);
                }
            }
            return new PropertyComparator(knownKeys);
        }

        /**
         * This class is a Comparator that compares two output property names against a list of given properties.
         */
        private class PropertyComparator : Comparer<AtomicValue>
        {

            /**
             * An integer constant that represents the middle of the list of known
             * properties.
             */
            public const int MIDDLE_GROUND = 10000000;

            private readonly IDictionary<String, int> knownKeys;

            public PropertyComparator(IDictionary<string, int> knownKeys)
            {
                this.knownKeys = knownKeys;
            }

            /**
             * Compares two properties according to their positions in the list of known properties.
             *
             * @param n0 the first property
             * @param n1 the second property
             * @return an integer less than zero, zero, or greater than zero depending on whether the first property
             * is less than, equal to, or greater than the second property respectively.
             */
            public int compare(AtomicValue n0, AtomicValue n1)
            {
                // The value -1 marks a name that is not in the list; listed positions are never
                // negative.
                int id0 = MapUtils.GetOrDefault(knownKeys, n0.getStringValue(), -1);
                int id1 = MapUtils.GetOrDefault(knownKeys, n1.getStringValue(), -1);

                if (id0 != -1)
                {
                    if (id1 == -1)
                    {
                        // A listed name is compared with an unlisted one as if the unlisted name
                        // sat at the "*" slot.
                        return id0.CompareTo(MIDDLE_GROUND);
                    }
                    else
                    {
                        return id0.CompareTo(id1);
                    }
                }
                //second one is known then id0 == -1 implicilty
                else if (id1 != -1)
                {
                    return MIDDLE_GROUND.CompareTo(id1);
                }
                else
                {
                    // Two unlisted names fall back to ordinal string order, so "Z" sorts before
                    // "a".
                    return String.Compare(n0.getStringValue(), n1.getStringValue(), StringComparison.Ordinal);
                }
            }

            /// <summary>
            /// The .NET Comparer entry point delegates to compare so both orderings agree.
            /// </summary>
            public override int Compare(AtomicValue a, AtomicValue b)
            {
                return compare(a, b);
            }
        }
    }

}
