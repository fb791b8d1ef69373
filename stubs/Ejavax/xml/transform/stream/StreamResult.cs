// Plain stand-in for the runtime's javax.xml.transform.stream.StreamResult: only the members that src/ calls.
using System.IO;

namespace Saxon.Ejavax.xml.transform.stream
{
    /// <summary>
    /// A destination that is a byte stream, a character writer, or the resource at its system id.
    /// </summary>
    public class StreamResult : Result
    {
        private Stream outputStream;
        private TextWriter writer;
        private string systemId;

        public StreamResult(string systemId)
        {
            this.systemId = systemId;
        }

        public StreamResult(Stream outputStream)
        {
            this.outputStream = outputStream;
        }

        public StreamResult(TextWriter writer)
        {
            this.writer = writer;
        }

        public Stream getOutputStream()
        {
            return outputStream;
        }

        public TextWriter getWriter()
        {
            return writer;
        }

        public string getSystemId()
        {
            return systemId;
        }
    }
}
