/*
 * Compiles an xs:override element. prepareAttributes resolves schemaLocation and builds the
 * referenced document as the original schema, applying a chameleon transformation when that
 * document has no target namespace. It then compiles the result of the override transformation as
 * the replacement schema. validate checks that the children are allowed kinds with no repeated
 * name per kind. postValidate gives each overriding component a redefinition level one above its
 * matching original, then copies the replacement schema into this document's schema. Both later
 * steps depend on originalSchema and replacementSchema as set in prepareAttributes, and return
 * early when these are null.
 */
using Saxon.Eej.config;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;



namespace Saxon.Eej.ee.schema.sdoc
{

    /// <summary>
    /// An xs:override element in an XML Schema document
    /// </summary>

    public class XSDOverride : SchemaElement
    {
        /// <summary>
        /// Components of the referenced document before the override is applied. This is null when
        /// the document is skipped, was already loaded, or has a conflicting target namespace.
        /// </summary>
        private SingleNamespaceSchema originalSchema;
        private SchemaDocument originalSchemaDocument;
        /// <summary>
        /// Compiled result of the override transformation. It stays null when the document is
        /// skipped or cannot be found, and postValidate then copies nothing.
        /// </summary>
        private SingleNamespaceSchema replacementSchema;

        public XSDOverride() : base()
        {
        }

        protected internal override void prepareAttributes()
        {
            // A language version of 10 means XSD 1.0, where xs:override is not allowed; the error
            // is reported here and validate checks it again.
            if (getXSDSchema().getSchemaCompiler().getLanguageVersion() == 10)
            {
                error("The xs:override element requires XSD 1.1 to be enabled");
            }

            AttributeMap atts = attributes();
            string[] attNames = { "id", "schemaLocation" };
            allowAttributes(atts, attNames);
            processId();

            string sl = atts.getValue("", "schemaLocation");
            if (sl == null)
            {
                missingAttribute("schemaLocation");
            }
            else
            {
                string baseURI = getBaseURI();
                SchemaCompiler sc = getXSDSchema().getSchemaCompiler();
                // The schemaLocation is resolved against this element's base URI. A source without
                // a system ID is rejected because the system ID is the basis of the re-reading and
                // earlier-load checks below.
                Saxon.Ejavax.xml.transform.Source source = SchemaReader.getSource(baseURI, sl, sc, null);
                if (source == null || source.getSystemId() == null)
                {
                    throw new SchemaException("The xsl:override/@schemaLocation resolves to a source with no known system ID");
                }
                // The re-reading key combines the target's system ID, the referring document's
                // base URI and this element's number from Navigator.getNumberSimple, for example
                // "b.xsd?referrer=a.xsd;index=2". The same target overridden from a different
                // document, or by a different xs:override element, therefore gets a different key.
                Saxon.Ejava.lang.StringBuilder sb = new Saxon.Ejava.lang.StringBuilder(64);
                sb.append(source.getSystemId());
                sb.append("?referrer=");
                sb.append(baseURI);
                sb.append(";index=");
                string sb2;
                int nn = Navigator.getNumberSimple(this, null);
                sb.append(nn.ToString());
                sb2= sb.ToString();
                if (sc.isBeingRead(sb2))
                {
                    // trying to redefine the same schema twice, probably via some complicated chain of overrides
                    // and includes. We will ignore it
                    replacementSchema = null;
                    // Skipping here leaves originalSchema null as well, so validate and
                    // postValidate return without doing anything for this element.
                    return;
                } else
                {
                    sc.setBeingRead(sb2);
                }
                // A document already loaded under the same system ID and this target namespace is
                // rejected, and returning leaves both schemas null.
                if (sc.getExistingSchemaDocument(source.getSystemId(), getXSDSchema().getTargetNamespace()) != null)
                {
                    error("Saxon can't handle overriding of a schema document that has already been loaded by a different route");
                    return;
                }
                try
                {
                    PipelineConfiguration pi = getSchemaNodeFactory().getPipelineConfiguration();
                    // The target document is first built as the unmodified original, and
                    // originalSchemaDocument and originalSchema are taken from it before any
                    // transformation.
                    SchemaDocument replacement = SchemaReader.buildSchemaDocument(source, sc, pi, this);
                    originalSchemaDocument = replacement;
                    originalSchema = replacement.getXSDSchema().getSchema();
                    string targetNamespace = replacement.getXSDSchema().getTargetNamespace();
                    if (!getSchema().getTargetNamespace().Equals(targetNamespace))
                    {
                        // An empty target namespace makes the target a chameleon document: it is
                        // transformed to take this document's namespace and then compiled. A
                        // compile failure only gives a warning, so the override is still
                        // attempted.
                        if (targetNamespace.Length == 0)
                        {
                            // chameleon schema without a known target namespace
                            originalSchemaDocument = replacement = sc.doChameleonTransformation(replacement.getDocument().getRootNode(), this);
                            originalSchema = replacement.getXSDSchema().getSchema();
                            try
                            {
                                XSDSchema rs = replacement.getXSDSchema();
                                rs.processAllAttributes();
                                rs.validateSubtree(sc);
                            }
                            catch (SchemaException)
                            {
                                sc.warning("The target of the xs:override is not a valid schema", this);
                            }
                        }
                        else
                        {
                            // A non-empty namespace that differs is an error. Clearing
                            // originalSchema makes validate and postValidate return early.
                            error("The targetNamespace of the overridden schema document differs from that of the overriding schema document");
                            this.originalSchema = null;
                        }
                    }
                    // The override transformation is applied, with this element, to the target
                    // document after any chameleon transformation. Its root is compiled by
                    // processing attributes and then validating the subtree, and the resulting
                    // schema becomes replacementSchema.
                    var docInfo = sc.doOverrideTransformation(replacement.getDocument().getRootNode(), this);
                    XSDSchema rootElement = docInfo.getXSDSchema();
                    rootElement.processAllAttributes();
                    rootElement.validateSubtree(sc);
                    replacementSchema = rootElement.getSchema();

                }
                catch (SchemaException err0)
                {
                    // Only an IOException wrapped in the SchemaException is turned into a warning.
                    // originalSchema then becomes an empty schema with an empty namespace, so
                    // validate still checks the children, while replacementSchema stays null so
                    // nothing is copied. Any other failure is rethrown.
                    Exception err = err0.getException();
                    if (err is IOException)
                    {
                        warning("Failed to locate overridden schema document " + sl);
                        originalSchema = new SingleNamespaceSchema((EnterpriseConfiguration)getConfiguration(), "");
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        public SingleNamespaceSchema getReplacementSchema()
        {
            return replacementSchema;
        }

        public SingleNamespaceSchema getOriginalSchema()
        {
            return originalSchema;
        }

        public SchemaDocument getOriginalSchemaDocument()
        {
            return originalSchemaDocument;
        }

        public override void validate(SchemaCompiler compiler)
        {
            if (compiler.getLanguageVersion() == 10)
            {
                error("xs:override requires XML Schema 1.1 to be enabled");
                return;
            }
            // originalSchema is null when prepareAttributes skipped or rejected the target, and
            // the child checks are then left out.
            if (originalSchema == null)
            {
                return;
            }

            // One name set per symbol space. Complex and simple types share typeNames, so a
            // complexType and a simpleType with the same name count as a repeat. An element and an
            // attribute both named "a" do not clash.
            HashSet<string> typeNames = new HashSet<string>();
            HashSet<string> attributeGroupNames = new HashSet<string>();
            HashSet<string> groupNames = new HashSet<string>();
            HashSet<string> elementNames = new HashSet<string>();
            HashSet<string> attributeNames = new HashSet<string>();
            HashSet<string> notationNames = new HashSet<string>();

            // HashSet.Add returns false for a name already present, which is how a second child of
            // the same kind and name is caught. Children without a name attribute are not counted,
            // and any child kind not listed goes to illegalElement.
            foreach (NodeInfo child in children())
            {
                int fp = child.getFingerprint();
                switch (fp)
                {
                    case StandardNames.XS_ANNOTATION:
                        // no action
                        break;
                    case StandardNames.XS_ATTRIBUTE:
                        string attName = child.getAttributeValue("", "name");
                        if (attName != null && !attributeNames.Add(attName))
                        {
                            error("Attempting to override the same attribute declaration more than once");
                        }
                        break;
                    case StandardNames.XS_ELEMENT:
                        string elName = child.getAttributeValue("", "name");
                        if (elName != null && !elementNames.Add(elName))
                        {
                            error("Attempting to override the same element declaration more than once");
                        }
                        break;
                    case StandardNames.XS_ATTRIBUTE_GROUP:
                        string agName = child.getAttributeValue("", "name");
                        if (agName != null && !attributeGroupNames.Add(agName))
                        {
                            error("Attempting to override the same attribute group more than once");
                        }
                        break;
                    case StandardNames.XS_COMPLEX_TYPE:
                    case StandardNames.XS_SIMPLE_TYPE:
                        string typeName = child.getAttributeValue("", "name");
                        if (typeName != null && !typeNames.Add(typeName))
                        {
                            error("Attempting to override the same type more than once");
                        }
                        break;
                    case StandardNames.XS_GROUP:
                        string gName = child.getAttributeValue("", "name");
                        if (gName != null && !groupNames.Add(gName))
                        {
                            error("Attempting to override the same named model group more than once");
                        }
                        break;
                    case StandardNames.XS_NOTATION:
                        string noteName = child.getAttributeValue("", "name");
                        if (noteName != null && !notationNames.Add(noteName))
                        {
                            error("Attempting to override the same notation declaration more than once");
                        }
                        break;
                    default:
                        illegalElement(child);
                        break;
                }
            }
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            // Both schemas are needed: the original gives the level to build on and the
            // replacement is what gets copied. If either is missing, nothing is changed.
            if (originalSchema == null || replacementSchema == null)
            {
                return;
            }
            // Each overriding component that has a same-named original gets that original's
            // redefinition level plus one. For example, an original at level 0 makes the override
            // 1, and overriding that result again gives 2. Components with no original are left
            // untouched.
            foreach (NodeInfo child in children())
            {
                int fp = child.getFingerprint();
                switch (fp)
                {
                    case StandardNames.XS_ATTRIBUTE:
                        AttributeDecl ad = ((XSDAttribute)child).getAttributeDeclaration();
                        if (ad != null)
                        {
                            AttributeDecl original = originalSchema.getAttributeDecl(ad.getComponentName());
                            if (original != null)
                            {
                                ad.setRedefinitionLevel(original.getRedefinitionLevel() + 1);
                            }
                        }
                        break;
                    case StandardNames.XS_ATTRIBUTE_GROUP:
                        AttributeGroupDecl agd = ((XSDAttributeGroup)child).getAttributeGroupDecl();
                        if (agd != null)
                        {
                            AttributeGroupDecl original = originalSchema.getAttributeGroup(agd.getAttributeGroupName());
                            if (original != null)
                            {
                                agd.setRedefinitionLevel(original.getRedefinitionLevel() + 1);
                            }
                        }
                        break;
                    case StandardNames.XS_COMPLEX_TYPE:
                        UserComplexType ct = ((XSDComplexType)child).getComplexType();
                        if (ct != null)
                        {
                            SchemaType original = originalSchema.getType(ct.getTypeName());
                            if (original != null)
                            {
                                ct.setRedefinitionLevel(original.getRedefinitionLevel() + 1);
                            }
                        }
                        break;
                    case StandardNames.XS_SIMPLE_TYPE:
                        // A failure to build the simple type definition is reported and ends
                        // postValidate at once, so later children get no level and the replacement
                        // schema is not copied.
                        SimpleTypeDefinition st;
                        try
                        {
                            st = ((XSDSimpleType)child).getSimpleTypeDefinition();
                        }
                        catch (SchemaException err)
                        {
                            error(err.Message);
                            return;
                        }
                        if (st != null)
                        {
                            SimpleType original = originalSchema.getSimpleType(st.getTypeName());
                            if (original != null)
                            {
                                st.setRedefinitionLevel(original.getRedefinitionLevel() + 1);
                            }
                        }
                        break;
                    case StandardNames.XS_ELEMENT:
                        ElementDecl el = ((XSDElement)child).getElementDeclaration();
                        if (el != null)
                        {
                            ElementDecl original = originalSchema.getElementDecl(el.getComponentName());
                            if (original != null)
                            {
                                el.setRedefinitionLevel(original.getRedefinitionLevel() + 1);
                            }
                        }
                        break;
                    case StandardNames.XS_GROUP:
                        ModelGroupDefinition md = ((XSDGroup)child).getGroupDeclaration();
                        if (md != null)
                        {
                            ModelGroupDefinition original = originalSchema.getGroup(md.getModelGroupName());
                            if (original != null)
                            {
                                md.setRedefinitionLevel(original.getRedefinitionLevel() + 1);
                            }
                        }
                        break;
                    case StandardNames.XS_NOTATION:
                        Notation no = ((XSDNotation)child).getNotation();
                        if (no != null)
                        {
                            Notation original = originalSchema.getNotation(no.getNotationName());
                            if (original != null)
                            {
                                no.setRedefinitionLevel(original.getRedefinitionLevel() + 1);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            if (replacementSchema != null)
            {
                // Finally the replacement schema is copied into the schema of the document that
                // contains this xs:override.
                replacementSchema.copyTo(getSchema(), compiler);
            }
        }

    }

}
