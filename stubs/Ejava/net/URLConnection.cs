// Plain stand-in for the runtime's java.net.URLConnection: only the members that src/ calls.
using System.IO;

namespace Saxon.Ejava.net
{
    /// <summary>
    /// An opened connection to a URL, giving the stream of its content.
    /// </summary>
    public class URLConnection
    {
        private readonly URL url;
        private readonly Stream inputStream;

        public URLConnection(URL url, Stream inputStream)
        {
            this.url = url;
            this.inputStream = inputStream;
        }

        public virtual Stream getInputStream()
        {
            return inputStream;
        }
    }
}
