// Plain stand-in for the core engine's DirectResourceResolver: only the members that src/ calls.
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.lib;

namespace Saxon.Callbacks
{
    /// <summary>
    /// Resolves a request by dereferencing its absolute URI directly: the result is a stream
    /// source for that URI, read when the source is parsed. Requests naming only a namespace
    /// get no result.
    /// </summary>
    public class DirectResourceResolver : JJ_ResourceResolver
    {
        private readonly Configuration config;

        public DirectResourceResolver(Configuration config)
        {
            this.config = config;
        }

        public Source resolve(JJ_ResourceRequest request)
        {
            if (request.uriIsNamespace || request.uri == null)
            {
                return null;
            }
            return new StreamSource(request.uri);
        }
    }
}
