// Plain stand-in for the core engine's NamespaceConstant: only the members that src/ calls.

namespace Saxon.Hej.lib
{
    /// <summary>
    /// Namespace URIs: the W3C ones, the processor's own extension namespace, and the
    /// namespaces this stand-in uses for generated names.
    /// </summary>
    public static class NamespaceConstant
    {
        public const string XML = "http://www.w3.org/XML/1998/namespace";
        public const string XMLNS = "http://www.w3.org/2000/xmlns/";
        public const string XSLT = "http://www.w3.org/1999/XSL/Transform";
        public const string SCHEMA = "http://www.w3.org/2001/XMLSchema";
        public const string SCHEMA_INSTANCE = "http://www.w3.org/2001/XMLSchema-instance";
        public const string XSI = SCHEMA_INSTANCE;
        public const string FN = "http://www.w3.org/2005/xpath-functions";
        public const string XPATH_FUNCTIONS = FN;
        public const string MAP = "http://www.w3.org/2005/xpath-functions/map";
        public const string ARRAY = "http://www.w3.org/2005/xpath-functions/array";
        public const string MATH = "http://www.w3.org/2005/xpath-functions/math";
        public const string ERR = "http://www.w3.org/2005/xqt-errors";
        public const string LOCAL = "http://www.w3.org/2005/xquery-local-functions";
        public const string EXSLT_COMMON = "http://exslt.org/common";
        public const string XLINK = "http://www.w3.org/1999/xlink";
        public const string CODEPOINT_COLLATION_URI = "http://www.w3.org/2005/xpath-functions/collation/codepoint";

        /// <summary>The processor's extension namespace (as used literally in src/config).</summary>
        public const string SAXON = "http://saxon.sf.net/";
        /// <summary>The extension namespace of the older release line (as used literally in src/config).</summary>
        public const string SAXON6 = "http://icl.com/saxon";

        // Namespaces for names the processor generates itself.
        public const string ANONYMOUS = "http://weldelia.com/ns/anonymous-type";
        public const string ANON_TYPE = ANONYMOUS;
        public const string SAXON_GENERATED_VARIABLE = "http://weldelia.com/ns/generated-variable";
        public const string SAXON_JAVA_TYPE = "http://weldelia.com/ns/external-type";
        public const string SAXON_XSLT_EXPORT = "http://weldelia.com/ns/xslt-export";
        /// <summary>The namespace of exported schema component models, as src/ee/schema/sdoc/SchemaDocument.cs reads it.</summary>
        public const string SCHEMA_COMPONENT_MODEL = "http://ns.weldelia.com/schema-component-model";

        /// <summary>True for namespaces that user-defined functions or extension instructions may not use.</summary>
        public static bool isReserved(string uri)
        {
            return uri != null && (uri == XSLT || uri == FN || uri == XML || uri == SCHEMA ||
                                   uri == SCHEMA_INSTANCE || uri == MAP || uri == ARRAY || uri == MATH || uri == ERR);
        }

        /// <summary>True for namespaces in which an XQuery 3.1 module may not declare functions.</summary>
        public static bool isReservedInQuery31(string uri)
        {
            return uri == FN || uri == XML || uri == SCHEMA || uri == SCHEMA_INSTANCE ||
                   uri == MATH || uri == MAP || uri == ARRAY;
        }

        /// <summary>The namespace URI conventionally bound to a prefix, or null.</summary>
        public static string getUriForConventionalPrefix(string prefix)
        {
            switch (prefix)
            {
                case "xsl": return XSLT;
                case "fn": return FN;
                case "xml": return XML;
                case "xs": return SCHEMA;
                case "xsi": return SCHEMA_INSTANCE;
                case "err": return ERR;
                case "map": return MAP;
                case "array": return ARRAY;
                case "math": return MATH;
                case "local": return LOCAL;
                case "saxon": return SAXON;
                default: return null;
            }
        }
    }
}
