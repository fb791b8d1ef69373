/*
 * Handles xs:import. It locates the schema document for the imported namespace and reads it,
 * unless its components are already present or being loaded. It then checks the document's target
 * namespace and registers the resulting schema with the configuration. prepareAttributes works
 * through a series of early exits: no attributes at all, a document the compiler has already read,
 * the built-in XML namespace schema, an import of the containing schema's own namespace, a
 * document currently being read, and the configuration's status for the namespace. Without a
 * schemaLocation, the source comes from the built-in XSI schema, a bundled functions schema, or
 * the compiler's SchemaURIResolver. Documents that cannot be located lead to warnings, other read
 * failures to errors.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Saxon.Eej.config;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;

using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;


namespace Saxon.Eej.ee.schema.sdoc
{

    /**
     * Handler for xs:import elements in schema document
     */

    public class XSDImport : AnnotationParent
    {

        /// <summary>
        /// Stays null after several early returns, for example when neither attribute is present or
        /// when the namespace equals the containing schema's target namespace.
        /// </summary>
        private PreparedSchema importedSchema = null;

        /**
         * Create an XSDImport and initialise variables
         */

        public XSDImport()
        {
        }


        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] permitted = { "id", "namespace", "schemaLocation" };
            allowAttributes(atts, permitted);
            processId();
            string schemaLocation = atts.getValue("", "schemaLocation");
            string nameSpace = atts.getValue("", "namespace");

            // @namespace and/or @schemaLocation may be absent
            if (schemaLocation == null && nameSpace == null)
            {
                return;
            }

            XSDSchema current = getXSDSchema();
            EnterpriseConfiguration config = (EnterpriseConfiguration)getConfiguration();
            SchemaCompiler compiler = current.getSchemaCompiler();

            // An absent namespace attribute means an import of no-namespace components,
            // represented as "".
            if (nameSpace == null)
            {
                nameSpace = "";
            }

            string baseUri = getBaseURI();
            if (schemaLocation != null)
            {
                // Test availability of schema document, to avoid an IO exception
                // Saxon 'feature': this scheme allows us to avoid parsing a schema document
                // more than once.
                try
                {
                    // The location is made absolute against this element's base URI. A document
                    // already read for the same namespace is reused instead of parsed again, and a
                    // malformed URI is ignored at this point.
                    string imported = ResolveURI.makeAbsolute(schemaLocation, baseUri).ToString();
                    XSDSchema exists = compiler.getExistingSchemaDocument(imported, nameSpace);
                    if (exists != null)
                    {
                        // Avoid reporting an error on duplicate schema document.
                        importedSchema = exists.getSchema();
                        return;
                    }
                }
                catch (UriFormatException)
                {
                    // no action. This will normally show up again later on.
                }
            }

            // The XML namespace with no location, or with either of the two standard locations,
            // uses the built-in schema. That schema is built and added unless the namespace status
            // is 3, and the method returns in both cases.
            if (nameSpace.Equals(NamespaceConstant.XML))
            {
                // special case for this namespace
                if (schemaLocation == null || schemaLocation.Equals("http://www.w3.org/2001/xml.xsd") ||
                    schemaLocation.Equals("http://www.w3.org/2001/03/xml.xsd"))
                {
                    if (config.getNamespaceStatus(nameSpace) != 3)
                    {
                        PreparedSchema xmlSchema = XMLNamespaceSchema.buildSchema(config);
                        importedSchema = xmlSchema;
                        config.addSchema(xmlSchema);
                    }
                    return;
                }
            }

            // Importing the containing schema's own target namespace is reported as an error, and
            // nothing is read.
            if (nameSpace.Equals(current.getTargetNamespace()))
            {
                error("The namespace attribute in the xs:import element cannot be the same as " +
                    "the targetNamespace of the containing schema");
                return;
            }

            // Saxon 9.4: the XSI namespace now almost behaves as a normal import. However, if there
            // is no schemaLocation attribute, we need to integrate the built-in declarations.

            Source resolvedModule = null;
            if (schemaLocation != null)
            {
                try
                {
                    resolvedModule = SchemaReader.getSource(baseUri, schemaLocation, compiler, nameSpace);
                }
                catch (SchemaException e)
                {
                    processSchemaException(schemaLocation, nameSpace, e);
                    return;
                }
            }

            // A document that is in the middle of being read is not entered again, so a chain of
            // imports leading back to it stops here.
            if (resolvedModule != null && compiler.isBeingRead(resolvedModule.getSystemId()))
            {
                return;
            }

            // The status value decides what follows. With 2 the import stops, with a warning when
            // a location was given, unless a source was resolved and MULTIPLE_SCHEMA_IMPORTS is
            // on. With 4 it always stops. With 3 it stops unless MULTIPLE_SCHEMA_IMPORTS is on.
            int status = config.getNamespaceStatus(nameSpace);

            // As with include, Saxon tries to avoid reading a schema document more than once.

            if (status == 2)
            {
                if (resolvedModule == null || (!compiler.isBeingRead(resolvedModule.getSystemId())
                    && !config.getBooleanProperty(Feature<bool>.MULTIPLE_SCHEMA_IMPORTS)))
                {
                    if (schemaLocation != null)
                    {
                        string mess = "The schema document at " + schemaLocation + " is not being read because " +
                            "schema components for this namespace are already being processed";
                        if (!nameSpace.Equals(NamespaceConstant.XML))
                        {
                            mess += ". To force the schema document to be read, set --multipleSchemaImports:on";
                        }
                        warning(mess);
                    }
                    return;
                }
            }


            if (status == 4)
            {
                return;
            }

            if (status == 3 &&
                    !config.getBooleanProperty(Feature<bool>.MULTIPLE_SCHEMA_IMPORTS))
            {
                if (schemaLocation != null)
                {
                    string mess = "The schema document at " + schemaLocation + " is not being read because schema " +
                        "components for this namespace are already available";
                    if (!nameSpace.Equals(NamespaceConstant.XML))
                    {
                        mess += ". To force the schema document to be read, set --multipleSchemaImports:on";
                    }
                    warning(mess);
                }
                return;
            }

            // A location that resolves to no source gives a warning and leaves an empty schema for
            // the namespace in importedSchema.
            if (resolvedModule == null && schemaLocation != null)
            {
                warning("Failed to locate imported schema document: " + schemaLocation);
                importedSchema = new SingleNamespaceSchema((EnterpriseConfiguration)getConfiguration(), nameSpace);
                return;
            }

            if (schemaLocation == null)
            {
                // Treat the XSI namespace specially
                if (nameSpace.Equals(NamespaceConstant.SCHEMA_INSTANCE))
                {
                    // Without a location, the XSI namespace uses the built-in schema, which is
                    // also added to the configuration.
                    PreparedSchema xsiSchema = XSINamespaceSchema.buildSchema(config);
                    importedSchema = xsiSchema;
                    config.addSchema(xsiSchema);
                    return;
                }

                // Attempt to locate the built-in schema of last resort if no schemaLocation is supplied.
                if (nameSpace.Equals(NamespaceConstant.FN))
                {
                    // The bundled functions schema is loaded only when the namespace is not yet
                    // available. Otherwise resolvedModule stays null and the method returns below
                    // without reading anything.
                    if (!config.isSchemaAvailable(NamespaceConstant.FN))
                    {
                        List<string> diagnostics = new List<string>();
                        Stream builtInSchema = Saxon.Hej.Version.platform.locateResource("xpath-functions.xsd", diagnostics);
                        if (config.isTiming())
                        {
                            config.getLogger().info("Loading schema from resources for: " + NamespaceConstant.FN);
                        }
                        resolvedModule = new StreamSource(builtInSchema, NamespaceConstant.FN + ".scm");

                    }
                }
                else
                {
                    SchemaURIResolver resolver = compiler.getSchemaURIResolver();
                    if (resolver != null)
                    {
                        try
                        {
                            // The resolver is asked with no location hints. No result gives a
                            // warning and an empty schema. More than one result is an error that
                            // leaves resolvedModule null, so nothing is read. A resolver
                            // XPathException is rethrown wrapped in a SchemaException.
                            Source[] resolvedModules = resolver.resolve(nameSpace, getBaseURI(), new string[0]);
                            if (resolvedModules == null || resolvedModules.Length == 0)
                            {
                                warning("Cannot locate a schema document for namespace " + nameSpace);
                                importedSchema = new SingleNamespaceSchema((EnterpriseConfiguration)getConfiguration(), nameSpace);
                                return;
                            }
                            if (resolvedModules.Length > 1)
                            {
                                error("SchemaURIResolver returned more than one schema document");
                            }
                            else
                            {
                                resolvedModule = resolvedModules[0];
                            }
                        }
                        catch (XPathException ex)
                        {
                            throw new SchemaException(ex);
                        }
                    }
                }
            }

            // Nothing is read when no location, resolver or built-in resource gave a source.
            if (resolvedModule == null)
            {
                return;
            }

            // Now read the schema document
            SchemaDocument doc = null;
            int errors;
            try
            {
                var pipe = getSchemaNodeFactory().getPipelineConfiguration();
                // resolvedModule is not null here; the case with no source has returned above.
                doc = SchemaReader.read(resolvedModule, compiler, pipe, null);
                XSDSchema importedXSD = doc.getXSDSchema();
                errors = doc.getXSDSchema().getErrorCount();
                importedSchema = importedXSD.getSchema();
            }
            catch (SchemaException ex)
            {
                processSchemaException(schemaLocation, nameSpace, ex);
                return;
            }

            bool valid = errors == 0;
            // The namespace is removed from the configuration before the validity check and added
            // back only at the end, once both namespace checks pass. On an error or a namespace
            // mismatch it stays removed.
            config.removeSchema(nameSpace);
            if (!valid)
            {
                throw new SchemaException("Imported schema is invalid");
            }

            string importedNamespace = doc.getTargetNamespace();
            // The comparison uses the targetNamespace declared by the document actually read.
            if (current.getTargetNamespace().Equals(importedNamespace))
            {
                error("The targetNamespace of the imported schema must not be the same as the " +
                    "targetNamespace of the importing schema");
                return;
            }
            // The namespace attribute must match the document's targetNamespace, where "" stands
            // for an absent attribute.
            if (!nameSpace.Equals(importedNamespace))
            {
                error("The namespace attribute in xs:import differs from the targetNamespace " +
                    "of the imported schema");
                return;
            }

            config.addSchema(importedSchema);
        }

        /// <summary>
        /// Uses the shared message-prefix test to tell a document that cannot be located (a
        /// warning) from other failures (an error). In both cases an empty schema for the namespace
        /// becomes importedSchema.
        /// </summary>
        private void processSchemaException(string schemaLocation, string nameSpace, SchemaException e)
        {
            Exception cause = e.getException();
            if (XSDInclude.isFileNotFoundException(cause))
            {
                warning("Imported schema document " + schemaLocation + " cannot be located: " +
                    cause.GetType().Name + " (" + cause.Message + ")");
            }
            else
            {
                error("Failed to process imported schema document: " + e.Message);
            }
            importedSchema = new SingleNamespaceSchema((EnterpriseConfiguration)getConfiguration(), nameSpace);
        }

        /**
         * Get the schema document that is imported
         *
         * @return the imported schema document
         */

        public PreparedSchema getImportedSchema()
        {
            return importedSchema;
        }


        /// <summary>
        /// Returns the namespace attribute as written, or "" when it is absent, not the target
        /// namespace of the document that was read.
        /// </summary>
        public string getTargetNamespace()
        {
            string ns = attributes().getValue("", "namespace");
            return ns == null ? "" : ns;
        }
    }
}
