// Plain stand-in for the runtime's java.net.HttpURLConnection: only the members that src/ calls.
using System.IO;
using System.Net.Http;

namespace Saxon.Ejava.net
{
    /// <summary>
    /// A connection over HTTP, wrapping the response received; its input stream is the response
    /// body.
    /// </summary>
    public class HttpURLConnection : URLConnection
    {
        private readonly HttpResponseMessage response;

        public HttpURLConnection(URL url, HttpResponseMessage response) : base(url, null)
        {
            this.response = response;
        }

        public override Stream getInputStream()
        {
            return response.Content.ReadAsStream();
        }
    }
}
