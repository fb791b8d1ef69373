using System;
using System.IO;
using System.Collections.Generic;
using Saxon.Eej.ee.serialize;
using Saxon.Eej.ee.style;
using Saxon.Eej.ee.trace;
using Saxon.Eej.ee.trans;
using Saxon.Eej.ee.type;
using Saxon.Eej.ee.validate;
using Saxon.Eej.type;
using Saxon.Eej.config;
using Saxon.Callbacks;
using Saxon.Hej.expr.visit;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.serialize;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr;
using Saxon.Hej.type;
using Saxon.Hej.expr.accum;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.sax;
using Saxon.Ejavax.xml.transform.dom;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Ejava.util;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Hej.util;
using Saxon.Eej.ee.stream;
using Saxon.Hej;
using Saxon.Eej.ee.pattern;
using Saxon.Hej.pattern;
using Saxon.Eej.ee.expr;
using Saxon.Eej.ee.expr.sort;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.expr.flwor;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions.hof;
using Saxon.Hej.ma.map;
using Saxon.Hej.ma.trie;
using Saxon.Hej.om;
using Saxon.Hej.sort;
using Saxon.Hej.z;
using Saxon.Hej.functions.registry;

namespace Saxon.Eej.ee.config
{

	/// <summary>
	///  Standard implementation of the SchemaURIResolver interface.
	///  This is used by default when resolving references to schema components.
	/// </summary>
	public class StandardSchemaResolver : SchemaURIResolver
	{

		public const string SCHEMA_NATURE = "http://www.w3.org/2001/XMLSchema";

		public const string VALIDATION_PURPOSE = "http://www.rddl.org/purposes#validation";

        private EnterpriseConfiguration config;

        private JJ_ResourceResolver resourceResolver;

        /// <summary>
        /// Create a StandardSchemaResolver
        /// </summary>
        /// <param name="config">the Saxon configuration</param>

        public StandardSchemaResolver(EnterpriseConfiguration config)
        {
            setConfiguration(config);
        }

        public void setConfiguration(Configuration config)
        {
            // The cast throws for any Configuration that is not an EnterpriseConfiguration.
            this.config = (EnterpriseConfiguration)config;
        }

        public Configuration getConfiguration()
        {
            return config;
        }

        /// <summary>Set the resource resolver held by this schema resolver.</summary>
        /// <param name="resolver">the resource resolver to use</param>
        internal void setResourceResolver(JJ_ResourceResolver resolver)
        {
            resourceResolver = resolver;
        }

        /**
        * Resolve a schema document URL, for use by the &lt;xsl:import-schema> or &lt;xs:import>
        * or &lt;xs:include> or &lt;xs:redefine> element. If a schema for the target namespace is already
        * available and multiple schema imports are not enabled, nothing is returned. The schema for the
        * XPath functions namespace is taken from a resource packaged with Saxon. Otherwise each location
        * is resolved against the base URI and offered to the configuration's ResourceResolver, falling
        * back to direct dereferencing.
        *
        * @param targetNamespace the namespace of the schema document being imported, included, or redefined
        * @param baseURI         the base URI for resolving the relative location of the schema document
        * @param locations       the set of suggested hints from the schema to identify where the schema can be
        *                        found. May be null if no locations are given, or if no suggested locations are available
        * @return the locations of the schema document.
        */
        public Source[] resolve(String targetNamespace, String baseURI, String[] locations)
        {
            // A resolver constructed with a null configuration is rejected here rather than later
            // in the lookup.
            if (this.config == null)
            {
                throw new NullPointerException("No configuration supplied to schema URI resolver");
            }
            // If the namespace already has a schema and multiple imports are disabled, nothing is
            // loaded. This avoids fetching a second copy of the schema.
            if (targetNamespace != null && config.isSchemaAvailable(targetNamespace) &&
                    !config.getConfigurationProperty<Boolean>(Feature<bool>.MULTIPLE_SCHEMA_IMPORTS))
            {
                return EMPTY_SOURCE_ARRAY;
                // schema already imported (seems to be caused by external DTD). Avoid the schemaLocation defaulting to the
                // target namespace
            }
            // The XPath functions namespace is always served from the bundled resource, and any
            // location hints are ignored.
            if (NamespaceConstant.XPATH_FUNCTIONS.Equals(targetNamespace))
            {
                return new Source[] { fetchResource("xpath-functions.scm", config) };
            }

            if (NamespaceConstant.XLINK.Equals(targetNamespace))
            {
                // Hack because the machine on which the W3C Test Suite runs apparently can't reach the w3 website;
                // the standard xlink.xsd has a 404 status so it won't get cached. For other namespaces we take the
                // location from the ResourceMap.
                locations = new String[] { "https://www.w3.org/1999/xlink.xsd" };
            }

            // Without a location hint, no source is returned. The target namespace is never used
            // as a fallback location.
            if (locations == null || locations.Length == 0)
            {
                return EMPTY_SOURCE_ARRAY;
                // No schemaLocation specified, so don't automatically fetch using the targetNamespace
            }

            try
            {
                // The result holds one Source per hint, in the same order as the hints, and any
                // single failure fails the whole call.
                Source[] result = new Source[locations.Length];
                for (int i = 0; i < locations.Length; i++)
                {
                    result[i] = resolveLocationHint(baseURI, locations[i]);
                }
                return result;

            }
            catch (TransformerException e)
            {
                throw XPathException.makeXPathException(e);
            }
        }

        private Source resolveLocationHint(String baseURI, String location)
        {
            // Resolve the location hint against the baseURI, then offer it to the configuration's
            // resource resolver, falling back to dereferencing it directly.
            JJ_ResourceRequest request = new JJ_ResourceRequest();
            request.relativeUri = location;
            request.baseUri = baseURI;
            request.nature = JJ_ResourceRequest.XSD_NATURE;
            request.purpose = "schema module";

            try
            {
                // The absolute URI is stored alongside the raw relative hint and the base URI, so
                // the resource resolver can match on any of them.
                request.uri = ResolveURI.makeAbsolute(location, baseURI).ToString();
            }
            catch (UriFormatException e)
            {
                throw new XPathException("Unable to reserve schemaLocation URI " + location, e);
            }

            // The configured resolver is consulted first. The direct resolver fetches the absolute
            // URI itself when the configured one yields nothing.
            return request.resolve(config.getResourceResolver(), new DirectResourceResolver(config));
        }

        private Source resolveNamespaceURI(String moduleURI, String baseURI)
        {
            // Again, using a resolver request just to check the content of the cache
            JJ_ResourceRequest request = new JJ_ResourceRequest();
            request.uri = moduleURI;
            request.baseUri = baseURI;
            request.uriIsNamespace = true;
            request.nature = JJ_ResourceRequest.XSD_NATURE;
            request.purpose = "schema module";

            try
            {
                // No direct fallback is given here, and a resolution failure yields null rather
                // than an exception.
                return request.resolve(config.getResourceResolver());
            }
            catch (TransformerException)
            {
                return null;
            }
        }

        /// <summary>
        /// A shared zero-length array, returned for every "nothing to load" case.
        /// </summary>
        private static readonly StreamSource[] EMPTY_SOURCE_ARRAY = new StreamSource[0];

        /**
         * Fetch a resource packaged with Saxon
         *
         * @param pathName the path of the packaged resource
         * @param config   the Configuration
         * @return a StreamSource containing the resource content
         */

        public static Source fetchResource(String pathName, Configuration config)
        {
            // A missing bundled resource means the library itself is incomplete, so this is
            // treated as an assertion failure rather than a recoverable error.
            Stream stream = Saxon.Hej.Version.platform.locateResource(pathName, new List<String>());
            if (stream == null)
            {
                throw new AssertionError("Failed to load " + pathName + " from the Saxon library");
            }
            if (config.isTiming())
            {
                config.getLogger().info("Loading internal schema: " + pathName);
            }
            // The returned source owns the open stream, and it has no system ID.
            return new StreamSource(stream);
        }
    }

}
