/*
 * Compiles an xs:redefine element. prepareAttributes resolves schemaLocation and reads the
 * referenced document into externalSchema, substituting an empty schema when the file cannot be
 * found. validate checks that the children are only attribute groups, types, model groups or
 * annotations with no repeated names, then copies externalSchema into a new redefinedSchema with
 * the same configuration and target namespace. postValidate copies redefinedSchema into this
 * document's schema, so prepareAttributes must run before both.
 */
using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;
using System.Collections.Generic;
using Saxon.Eej.ee.schema.sdoc;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// An xs:redefine element in an XML Schema document.
    /// </summary>

    public class XSDRedefine : SchemaElement
    {

        /// <summary>
        /// Schema read from the referenced document, or an empty placeholder with an empty
        /// namespace when the file is not found. It is null after a recursion or earlier-load
        /// error, which makes validate do nothing.
        /// </summary>
        private SingleNamespaceSchema externalSchema;
        private SingleNamespaceSchema redefinedSchema;
        private string externalSchemaDocumentURI;

        /// <summary>
        /// Create an xs:redefine element
        /// </summary>

        public XSDRedefine() : base()
        {
        }

        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] attNames = { "id", "schemaLocation" };
            allowAttributes(atts, attNames);
            processId();

            string sl = atts.getValue("", "schemaLocation");
            if (sl == null)
            {
                missingAttribute("schemaLocation");
                // Without a schemaLocation there is nothing to redefine, so processing is
                // abandoned by throwing instead of continuing.
                throw new SchemaException("Processing abandoned");
            }

            string baseURI = getBaseURI();
            PipelineConfiguration pi = getSchemaNodeFactory().getPipelineConfiguration();
            SchemaCompiler sc = getXSDSchema().getSchemaCompiler();
            Saxon.Ejavax.xml.transform.Source source = null;
            try
            {
                source = SchemaReader.getSource(baseURI, sl, sc, null);
            } catch (SchemaException err) {
                handleSchemaException(sl, err);
            }

            if (source == null)
            {
                warning("Failed to locate redefined schema document " + sl);
                externalSchema = new SingleNamespaceSchema((EnterpriseConfiguration)getConfiguration(), "");
            }


            if (source != null)
            {
                // The plain system ID is the recursion key, so a document that reaches itself
                // through includes or redefines is reported and externalSchema stays null.
                if (sc.isBeingRead(source.getSystemId()))
                {
                    error("The schema document " + source.getSystemId() + " includes or redefines itself recursively");
                    return;
                }

                // Check that we haven't already included this schema document a different way.
                if (sc.getExistingSchemaDocument(source.getSystemId(), getXSDSchema().getTargetNamespace()) != null)
                {
                    error("Saxon can't handle redefinition of a schema document that has already been loaded by a different route");
                    return;
                }


                try
                {
                    // SchemaReader.read compiles the referenced document, and its system ID is
                    // kept as externalSchemaDocumentURI.
                    XSDSchema xs = SchemaReader.read(source, sc, pi, this).getXSDSchema();
                    externalSchema = xs.getSchema();
                    externalSchemaDocumentURI = xs.getSystemId();
                } catch (SchemaException err) {
                    handleSchemaException(sl, err);
                }
            }


        }

        /// <summary>
        /// Only a cause that XSDInclude.isFileNotFoundException accepts is turned into a warning
        /// with an empty placeholder schema. Any other SchemaException is rethrown to the caller of
        /// prepareAttributes.
        /// </summary>
        private void handleSchemaException(string schemaLocation, SchemaException e) {
            if (XSDInclude.isFileNotFoundException(e.getException())) {
                warning("Failed to locate redefined schema document " + schemaLocation);
                externalSchema = new SingleNamespaceSchema((EnterpriseConfiguration)getConfiguration(), "");
            } else {
                throw e;
            }
        }

        public SingleNamespaceSchema getRedefinedSchema()
        {
            return redefinedSchema;
        }

        public SingleNamespaceSchema getExternalSchema()
        {
            return externalSchema;
        }

        public string getExternalSchemaDocumentURI()
        {
            return externalSchemaDocumentURI;
        }

        public override void validate(SchemaCompiler compiler)
        {
            if (externalSchema == null)
            {
                return;
            }

            // Unlike xs:override, only types, attribute groups and model groups may be redefined
            // here, so xs:element, xs:attribute and xs:notation children go to illegalElement.
            // Complex and simple types share one name set.
            HashSet<string> typeNames = new HashSet<string>();
            HashSet<string> attributeGroupNames = new HashSet<string>();
            HashSet<string> groupNames = new HashSet<string>();

            foreach (NodeInfo child in children())
            {
                switch (child.getFingerprint())
                {
                    case StandardNames.XS_ATTRIBUTE_GROUP:
                        string agName = child.getAttributeValue("", "name");
                        if (agName != null && !attributeGroupNames.Add(agName))
                        {
                            error("Attempting to redefine the same attribute group more than once");
                        }
                        break;
                    case StandardNames.XS_COMPLEX_TYPE:
                    case StandardNames.XS_SIMPLE_TYPE:
                        string typeName = child.getAttributeValue("", "name");
                        if (typeName != null && !typeNames.Add(typeName))
                        {
                            error("Attempting to redefine the same type more than once");
                        }
                        break;
                    case StandardNames.XS_GROUP:
                        string gName = child.getAttributeValue("", "name");
                        if (gName != null && !groupNames.Add(gName))
                        {
                            error("Attempting to redefine the same named model group more than once");
                        }
                        break;
                    case StandardNames.XS_ANNOTATION:
                        break;
                    default:
                        illegalElement(child);
                        break;
                }
            }
            // redefinedSchema is a new schema filled by copying externalSchema into it. It stays
            // null when externalSchema is null, and postValidate then copies nothing.
            redefinedSchema = new SingleNamespaceSchema(externalSchema.getConfiguration(), externalSchema.getTargetNamespace());
            externalSchema.copyTo(redefinedSchema, compiler);
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            if (redefinedSchema != null)
            {
                redefinedSchema.copyTo(getSchema(), compiler);
            }
        }

    }

}
