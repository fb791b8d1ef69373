/*
 * Builds the linked tree for a schema document so that each XSD element becomes a specialised
 * schema element object, chosen by the element's name fingerprint and, for xs:restriction, also by
 * the parent's fingerprint. A tree builder calls makeElementNode for each element. The factory
 * creates the node, attaches itself, the namespaces, the attributes, the parent and the location,
 * and returns the node. Each xs:schema element triggers a license check and gets a new
 * single-namespace schema container wired to the compiler and the referring element held here. The
 * factory also keeps a table of id values, which registerId uses to reject ids that are invalid or
 * already used.
 */
using System.Collections.Generic;

using Saxon.Hej.om;
using Saxon.Hej.@event;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;
using Configuration = Saxon.Hej.Configuration;
using Saxon.Eej.config;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class SchemaNodeFactory : NodeFactory
    {


        /// <summary>
        /// Pipeline configuration given at construction and returned by getPipelineConfiguration.
        /// makeElementNode uses its own pipe parameter instead.
        /// </summary>
        private PipelineConfiguration pipe;

        private SchemaCompiler compiler;

        /// <summary>
        /// The pipeline's configuration, cast once in the constructor. It is used for the license
        /// check and for each new SingleNamespaceSchema. The cast fails if the configuration is not
        /// an EnterpriseConfiguration.
        /// </summary>
        private EnterpriseConfiguration config;

        /// <summary>
        /// Referring element passed on to every XSDSchema this factory creates.
        /// </summary>
        private SchemaElement referrer;

        /// <summary>
        /// Maps each registered id value to the element that declared it. buildSchemaDocument
        /// creates one factory per document, so id uniqueness is checked within a single schema
        /// document.
        /// </summary>
        private Dictionary<string, SchemaElement> idTable = new Dictionary<string, SchemaElement>(32);

        public PipelineConfiguration getPipelineConfiguration() => pipe;
        public SchemaCompiler getSchemaCompiler() => compiler;

        public SchemaNodeFactory(SchemaCompiler compiler, PipelineConfiguration pipe, SchemaElement referrer) =>
            (this.compiler, this.pipe, config, this.referrer) = (compiler, pipe, (EnterpriseConfiguration)pipe.getConfiguration(), referrer);

        /// <summary>
        /// The location is read before the node is built. The node is then given this factory and
        /// the namespace map before initialise receives the name, type, attributes, parent and
        /// sequence number, and its location last. The final cast assumes the chosen SchemaElement
        /// subclass is also an ElementImpl.
        /// </summary>
        public ElementImpl makeElementNode(NodeInfo parent, NodeName elemName, SchemaType elemType, bool isNilled, AttributeMap attlist, NamespaceMap namespaces, PipelineConfiguration pipe, Location locationId, int sequence)
        {
            string systemId = null;
            int lineNumber = -1;
            int columnNumber = -1;
            systemId = locationId.getSystemId();
            lineNumber = locationId.getLineNumber();
            columnNumber = locationId.getColumnNumber();
            // The fingerprint is taken from the name pool of the pipe argument. It is compared
            // with the StandardNames constants in makeXSDElement, so a name that matches no case
            // becomes an UnknownElement.
            int elfingerprint = elemName.obtainFingerprint(pipe.getConfiguration().getNamePool());
            SchemaElement node = makeXSDElement(elfingerprint, parent.getFingerprint());
            // Only xs:schema elements trigger the schema-validation license check, so the check
            // runs once per schema document root.
            if (node is XSDSchema)
            {
                config.checkLicensedFeature(Configuration.LicenseFeature.SCHEMA_VALIDATION, "schema processing", -1);

            }
            node.setSchemaNodeFactory(this);
            node.setNamespaceMap(namespaces);
            node.initialise(elemName, elemType, attlist, parent, sequence);
            node.setLocation(systemId, lineNumber, columnNumber);
            return (ElementImpl)node;
        }

        /// <summary>
        /// Several names share one class. xs:all, xs:choice and xs:sequence give XSDCompositor.
        /// xs:key, xs:keyref and xs:unique give XSDIdentityConstraint. xs:assert and xs:assertion
        /// give XSDAssert. The facet names give XSDFacet. xs:appinfo and xs:documentation give
        /// XSDDocumentation.
        /// </summary>
        private SchemaElement makeXSDElement(int f, int parent)
        {


            switch (f)
            {
                case StandardNames.XSD_ALTERNATIVE:
                    return new XSDAlternative();


                case StandardNames.XSD_ANNOTATION:
                    return new XSDAnnotation();


                case StandardNames.XSD_ASSERT:
                    return new XSDAssert();


                case StandardNames.XSD_ASSERTION:
                    return new XSDAssert();


                case StandardNames.XSD_ATTRIBUTE:
                    return new XSDAttribute();


                case StandardNames.XSD_ALL:
                    return new XSDCompositor();


                case StandardNames.XSD_ANY:
                    return new XSDAny();


                case StandardNames.XSD_ANY_ATTRIBUTE:
                    return new XSDAnyAttribute();


                case StandardNames.XSD_ATTRIBUTE_GROUP:
                    return new XSDAttributeGroup();


                case StandardNames.XSD_CHOICE:
                    return new XSDCompositor();


                case StandardNames.XSD_COMPLEX_CONTENT:
                    return new XSDComplexContent();


                case StandardNames.XSD_COMPLEX_TYPE:
                    return new XSDComplexType();


                case StandardNames.XSD_DEFAULT_OPEN_CONTENT:
                    return new XSDDefaultOpenContent();


                case StandardNames.XSD_ELEMENT:
                    return new XSDElement();


                case StandardNames.XSD_EXTENSION:
                    return new XSDExtension();


                case StandardNames.XSD_GROUP:
                    return new XSDGroup();


                case StandardNames.XSD_IMPORT:
                    return new XSDImport();


                case StandardNames.XSD_INCLUDE:
                    return new XSDInclude();


                case StandardNames.XSD_KEY:
                    return new XSDIdentityConstraint();


                case StandardNames.XSD_KEYREF:
                    return new XSDIdentityConstraint();


                case StandardNames.XSD_LIST:
                    return new XSDList();


                case StandardNames.XSD_NOTATION:
                    return new XSDNotation();


                case StandardNames.XSD_OPEN_CONTENT:
                    return new XSDOpenContent();


                case StandardNames.XSD_OVERRIDE:
                    return new XSDOverride();


                case StandardNames.XSD_REDEFINE:
                    return new XSDRedefine();


                case StandardNames.XSD_RESTRICTION:
                    // The class depends on the parent. A restriction inside xs:simpleType gives
                    // XSDSimpleTypeRestriction, and one inside xs:simpleContent gives
                    // XSDSimpleContentRestriction. Any other parent, xs:complexContent included,
                    // gives XSDComplexContentRestriction.
                    if (parent == StandardNames.XSD_SIMPLE_TYPE)
                    {
                        return new XSDSimpleTypeRestriction();

                    }
                    else if (parent == StandardNames.XSD_SIMPLE_CONTENT)
                    {
                        return new XSDSimpleContentRestriction();

                    }
                    else
                    {
                        return new XSDComplexContentRestriction();

                    }


                case StandardNames.XSD_SCHEMA:
                    // Each xs:schema element gets its own new SingleNamespaceSchema, plus the
                    // compiler and referrer held by this factory.
                    XSDSchema xsdSchema = new XSDSchema();
                    SingleNamespaceSchema schema = new SingleNamespaceSchema(config, "");
                    xsdSchema.setSchema(schema);
                    xsdSchema.setSchemaCompiler(compiler);
                    xsdSchema.setReferrer(referrer);
                    return xsdSchema;


                case StandardNames.XSD_SEQUENCE:
                    return new XSDCompositor();


                case StandardNames.XSD_SIMPLE_CONTENT:
                    return new XSDSimpleContent();


                case StandardNames.XSD_SIMPLE_TYPE:
                    return new XSDSimpleType();


                case StandardNames.XSD_UNIQUE:
                    return new XSDIdentityConstraint();


                case StandardNames.XSD_UNION:
                    return new XSDUnion();


                case StandardNames.XSD_APPINFO:
                case StandardNames.XSD_DOCUMENTATION:
                    return new XSDDocumentation();


                case StandardNames.XSD_FIELD:
                case StandardNames.XSD_SELECTOR:
                    return new XSDFieldOrSelector();


                case StandardNames.XSD_ENUMERATION:
                case StandardNames.XSD_EXPLICIT_TIMEZONE:
                case StandardNames.XSD_FRACTION_DIGITS:
                case StandardNames.XSD_LENGTH:
                case StandardNames.XSD_MAX_LENGTH:
                case StandardNames.XSD_MAX_EXCLUSIVE:
                case StandardNames.XSD_MAX_INCLUSIVE:
                case StandardNames.XSD_MAX_SCALE:
                case StandardNames.XSD_MIN_EXCLUSIVE:
                case StandardNames.XSD_MIN_INCLUSIVE:
                case StandardNames.XSD_MIN_LENGTH:
                case StandardNames.XSD_MIN_SCALE:
                case StandardNames.XSD_PATTERN:
                case StandardNames.XSD_TOTAL_DIGITS:
                case StandardNames.XSD_WHITESPACE:
                case 531:
                    return new XSDFacet();



                case StandardNames.SAXON_PARAM:
                    return new SaxonParam();



                case StandardNames.SAXON_PREPROCESS:
                    return new SaxonPreprocess();



                // The Saxon substring elements are built as facets, like the standard facet names
                // above.
                case StandardNames.SAXON_MATCHING_SUBSTRING:
                case StandardNames.SAXON_NON_MATCHING_SUBSTRING:
                    return new XSDFacet();


                // Any unrecognised name gives an UnknownElement. SchemaReader.read rejects such an
                // element when it is the outermost element.
                default:
                    return new UnknownElement();


            }

        }


        /// <summary>
        /// Text content becomes a plain TextImpl, and the parent argument is not used.
        /// </summary>
        public TextImpl makeTextNode(NodeInfo parent, UnicodeString content)
        {
            return new TextImpl(content);
        }

        /// <summary>
        /// Errors are returned, not thrown, and null means the id was accepted. Validity is checked
        /// first, so an invalid id is never stored. For example, "1a" fails the NCName check.
        /// Registering "a1" twice gives null the first time and a "Non-unique id value" exception
        /// the second time.
        /// </summary>
        public SchemaException? registerId(string id, SchemaElement element)
        {
            if (!NameChecker.isValidNCName(id))
            {
                return new SchemaException("Invalid id value " + Err.wrap(id));
            }
            if (MapUtils.Get(idTable, id) != null)
            {
                return new SchemaException("Non-unique id value " + Err.wrap(id));
            }
            MapUtils.Put(idTable, id, element);
            return null;
        }


    }

}
