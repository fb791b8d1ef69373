using System;
using System.IO;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.om;

namespace Saxon.Api.Support
{
    /// <summary>
    /// Lets the engine use a ResourceResolver of the API. A request is passed to the resolver as
    /// a ResourceRequest; the resource it returns becomes a Source: a text resource is read as a
    /// stream or reader, an XML reader's content is read out as text, and a node is used as it is.
    /// When the resolver returns nothing, the configuration's own resolver is asked.
    /// </summary>
    public class JResourceResolverWrappingCS : JJ_ResourceResolver
    {
        private readonly ResourceResolver resolver;
        private readonly Configuration config;

        public JResourceResolverWrappingCS(ResourceResolver resolver, Configuration config)
        {
            this.resolver = resolver;
            this.config = config;
        }

        public Source resolve(JJ_ResourceRequest request)
        {
            Uri uri = request.uri == null ? null : new Uri(request.uri, UriKind.RelativeOrAbsolute);
            IResource resource = resolver == null ? null : resolver(new ResourceRequest { Uri = uri, Nature = request.nature });
            if (resource == null)
            {
                JJ_ResourceResolver fallback = config.getResourceResolver();
                return fallback == null || fallback == this ? null : fallback.resolve(request);
            }
            if (resource is TextResource text)
            {
                return text.hasStream()
                    ? new StreamSource(text.InputStream, request.uri)
                    : new StreamSource(text.TextReader, request.uri);
            }
            if (resource is XmlReaderResource xr)
            {
                var reader = xr.XmlReader;
                reader.MoveToContent();
                return new StreamSource(new StringReader(reader.ReadOuterXml()), request.uri);
            }
            XdmValue item = resource.GetXdmItem();
            if (item is XdmNode node)
            {
                return ((NodeInfo)node.Unwrap()).asActiveSource();
            }
            throw new ArgumentException("The resource resolver returned a resource of an unusable kind for " + request.uri);
        }
    }
}
