/*
 * Handles xs:include. It resolves schemaLocation and reuses a document the compiler has already
 * read for this target namespace. Otherwise it reads the document with this element as referrer,
 * marks it as read, and keeps the result in includedSchema. A document that cannot be located
 * produces a warning and an empty schema; other read failures are reported and rethrown.
 * isFileNotFoundException is shared with the import handler to tell these two cases apart.
 */
using System;
using Saxon.Eej.config;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Eej.ee.schema.sdoc
{

    /**
     * Handler for xs:include elements in schema document
     */

    public class XSDInclude : AnnotationParent
    {

        /// <summary>
        /// Stays null when schemaLocation is missing or when the include is recursive.
        /// </summary>
        private PreparedSchema includedSchema = null;

        /**
         * Create an XSDInclude and initialise variables
         */

        public XSDInclude()
        {

        }


        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] permitted = { "id", "schemaLocation" };
            allowAttributes(atts, permitted);
            processId();

            string schemaLocation = atts.getValue("", "schemaLocation");
            if (schemaLocation == null)
            {
                missingAttribute("schemaLocation");
                return;
            }


            SchemaCompiler compiler = getXSDSchema().getSchemaCompiler();


            string baseUri = getBaseURI();

            // Test availability of schema document, to avoid an IO exception
            // Saxon 'feature': this scheme allows us to avoid parsing a schema document
            // more than once.
            try
            {
                string imported = ResolveURI.makeAbsolute(schemaLocation, baseUri).ToString();
                // An existing document is looked up by its absolute URI and the including schema's
                // target namespace.
                XSDSchema exists = compiler.getExistingSchemaDocument(imported, getXSDSchema().getTargetNamespace());
                if (exists != null)
                {
                    includedSchema = exists.getSchema();
                    return;
                }
            }
            catch (UriFormatException)
            {
                // no action. This will normally show up again later on.
            }

            Source resolvedModule = null;
            try
            {
                // Unlike in the import handler, no namespace is passed when resolving the
                // location.
                resolvedModule = SchemaReader.getSource(getBaseURI(), schemaLocation, compiler, null);
            }
            catch (SchemaException se)
            {
                // Either rethrows or records an empty schema. In the not-found case resolvedModule
                // stays null, so the check below also warns and replaces includedSchema with
                // another empty schema.
                handleSchemaException(schemaLocation, se);
            }
            if (resolvedModule == null)
            {
                warning("Failed to locate included schema document " + schemaLocation);
                includedSchema = new SingleNamespaceSchema((EnterpriseConfiguration)getConfiguration(), "");
                return;
            }

            // A module that is currently being read is not read again; a warning is given instead.
            if (compiler.isBeingRead(resolvedModule.getSystemId()))
            {
                warning("Module " + resolvedModule.getSystemId() + " includes itself recursively");
                return;
            }

            try
            {
                var factory = getSchemaNodeFactory();
                var pipe = factory.getPipelineConfiguration();
                // This element is passed as the referrer, both to the reader and to setReferrer on
                // the result.
                XSDSchema incSchema = SchemaReader.read(resolvedModule, compiler, pipe, this).getXSDSchema();
                incSchema.setReferrer(this);
                includedSchema = incSchema.getSchema();
                // The document is recorded as read under its system id together with its
                // XSDSchema.
                compiler.markAsRead(resolvedModule.getSystemId(), incSchema);
            }
            catch (SchemaException e)
            {
                handleSchemaException(schemaLocation, e);
            }
        }

        private void handleSchemaException(string schemaLocation, SchemaException e)
        {
            Exception cause = e.getException();
            if (isFileNotFoundException(cause))
            {
                warning("Included schema document " + schemaLocation + " cannot be located: " +
                    cause.GetType().Name + " (" + cause.Message + ")");
                includedSchema = new SingleNamespaceSchema((EnterpriseConfiguration)getConfiguration(), "");
            }
            else
            {
                error("Failed to process included schema document " + schemaLocation);
                // After the error is reported, the exception propagates out of prepareAttributes.
                throw e;
            }
        }

        /// <summary>
        /// Relies on the message text: a non-null cause whose message starts with "Unable to
        /// retrieve", such as "Unable to retrieve a.xsd", returns true, and a null cause returns
        /// false.
        /// </summary>
        public static bool isFileNotFoundException(Exception cause)
        {
            // Unfortunate but perhaps unavoidable dependency on the wording of an XPathException error message
            return cause != null && cause.Message.StartsWith("Unable to retrieve");
        }

        /**
         * Get the schema document that is included
         *
         * @return the included schema document
         */

        public PreparedSchema getIncludedSchema()
        {
            return includedSchema;
        }
    }
}
