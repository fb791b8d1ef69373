// Plain stand-in for the runtime's javax.xml.transform.stream.StreamSource: only the members that src/ calls.
using System.IO;

namespace Saxon.Ejavax.xml.transform.stream
{
    /// <summary>
    /// A source read from a byte stream, a character reader, or the resource at its system id.
    /// </summary>
    public class StreamSource : Source
    {
        private Stream inputStream;
        private TextReader reader;
        private string systemId;

        public StreamSource(string systemId)
        {
            this.systemId = systemId;
        }

        /// <summary>A source for a file, whose system id is the file's URI.</summary>
        public StreamSource(Saxon.Ejava.io.File file)
        {
            systemId = file.toURI().ToString();
        }

        public StreamSource(Stream inputStream)
        {
            this.inputStream = inputStream;
        }

        public StreamSource(Stream inputStream, string systemId)
        {
            this.inputStream = inputStream;
            this.systemId = systemId;
        }

        public StreamSource(TextReader reader)
        {
            this.reader = reader;
        }

        public StreamSource(TextReader reader, string systemId)
        {
            this.reader = reader;
            this.systemId = systemId;
        }

        public Stream getInputStream()
        {
            return inputStream;
        }

        public TextReader getReader()
        {
            return reader;
        }

        public string getSystemId()
        {
            return systemId;
        }

        public void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }
    }
}
