// Plain stand-in for the core engine's ResourceRequest: only the members that src/ calls.
using Saxon.Ejavax.xml.transform;

namespace Saxon.Hej.lib
{
    /// <summary>A request for a resource, handed to resource resolvers.</summary>
    public class JJ_ResourceRequest
    {
        /// <summary>The nature of a schema document (the XML Schema namespace).</summary>
        public const string XSD_NATURE = NamespaceConstant.SCHEMA;

        /// <summary>The absolute URI of the resource (or a namespace URI, see uriIsNamespace).</summary>
        public string uri;
        public string baseUri;
        public string relativeUri;
        public string nature;
        public string purpose;
        public bool uriIsNamespace;

        /// <summary>Asks each resolver in turn (nulls skipped) and returns the first Source obtained, or null.</summary>
        public Source resolve(params JJ_ResourceResolver[] resolvers)
        {
            foreach (JJ_ResourceResolver resolver in resolvers)
            {
                if (resolver != null)
                {
                    Source s = resolver.resolve(this);
                    if (s != null)
                    {
                        return s;
                    }
                }
            }
            return null;
        }
    }
}
