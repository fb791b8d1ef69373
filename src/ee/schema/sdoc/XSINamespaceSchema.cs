using Saxon.Eej.config;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Builds the in-memory schema of the XML Schema instance namespace: the global attribute
    /// declarations of xsi:type (an xs:QName), xsi:nil (an xs:boolean), xsi:schemaLocation (a list
    /// of xs:anyURI) and xsi:noNamespaceSchemaLocation (an xs:anyURI).
    /// </summary>
    public class XSINamespaceSchema
    {
        /// <summary>Build the schema for the xsi namespace.</summary>
        public static PreparedSchema buildSchema(EnterpriseConfiguration config)
        {
            SingleNamespaceSchema xsiSchema = new SingleNamespaceSchema(config, NamespaceConstant.SCHEMA_INSTANCE);
            addAttribute(xsiSchema, StandardNames.XSI_TYPE, BuiltInAtomicType.QNAME);
            addAttribute(xsiSchema, StandardNames.XSI_NIL, BuiltInAtomicType.BOOLEAN);
            addAttribute(xsiSchema, StandardNames.XSI_SCHEMA_LOCATION, BuiltInListType.ANY_URIS);
            addAttribute(xsiSchema, StandardNames.XSI_NO_NAMESPACE_SCHEMA_LOCATION, BuiltInAtomicType.ANY_URI);
            return xsiSchema;
        }

        private static void addAttribute(SingleNamespaceSchema schema, int fingerprint, SimpleType type)
        {
            AttributeDecl decl = new AttributeDecl(schema.getConfiguration(), true);
            decl.setAttributeName(StandardNames.getStructuredQName(fingerprint));
            decl.setSimpleType(type);
            schema.addAttributeDecl(decl);
        }
    }
}
