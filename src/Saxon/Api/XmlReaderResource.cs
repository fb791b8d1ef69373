using System.Xml;

namespace Saxon.Api
{
    /// <summary>A resource supplied as an XML reader, from which the XML is to be parsed.</summary>
    public class XmlReaderResource : IResource
    {
        private readonly XmlReader reader;

        public XmlReaderResource(XmlReader reader)
        {
            this.reader = reader;
        }

        /// <summary>The reader.</summary>
        public XmlReader XmlReader => reader;

        /// <summary>None: the XML is only available by reading it with the reader.</summary>
        public XdmValue GetXdmItem()
        {
            return null;
        }
    }
}
