using System.IO;

namespace Saxon.Api
{
    /// <summary>A resource supplied as text: either a byte stream or a text reader.</summary>
    public class TextResource : IResource
    {
        private readonly Stream stream;
        private readonly TextReader reader;

        /// <summary>A resource read from a byte stream.</summary>
        public TextResource(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>A resource read from a text reader.</summary>
        public TextResource(TextReader reader)
        {
            this.reader = reader;
        }

        /// <summary>True if the resource is supplied as a byte stream.</summary>
        public bool hasStream()
        {
            return stream != null;
        }

        /// <summary>The byte stream, or null if the resource is supplied as a text reader.</summary>
        public Stream InputStream => stream;

        /// <summary>The text reader; for a byte stream, a reader over it (UTF-8 unless a byte order mark says otherwise).</summary>
        public TextReader TextReader => reader ?? new StreamReader(stream);

        /// <summary>The text of the resource as an xs:string value (this reads the resource).</summary>
        public XdmValue GetXdmItem()
        {
            return new XdmAtomicValue(TextReader.ReadToEnd());
        }
    }
}
