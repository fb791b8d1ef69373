/*
 * Opens URLs as connections or streams. http and https are fetched with one shared HttpClient
 * using a synchronous GET, and file URLs open the local path for reading. Any other protocol
 * raises XPathException, and urlStream reports every failure as an IOException.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Xml.XPath;
using Saxon.Ejava.net;

namespace Saxon.Impl.Overrides
{
    public class ResourceLoader
    {

        public static int MAX_REDIRECTS = 20;

        /// <summary>
        /// This single static client is shared by every request in the process.
        /// </summary>
        static readonly HttpClient _client = new HttpClient();

        public static URLConnection urlConnection(URL url)
        {
            if ("http" == url.getProtocol() || "https" == url.getProtocol())
            {
                HttpResponseMessage response = readHttp(url.toURI().ToString());
                return new HttpURLConnection(url, response);
            } else if ("file" == url.getProtocol())
            {
                // File URLs are read from the URL's path component through File.OpenRead.
                Stream inputStream = File.OpenRead(url.getPath());
                return new URLConnection(url, inputStream);

            } else
            {
                throw new XPathException("Cannot handle protocol " + url.getProtocol());
            }
        }

        public static HttpResponseMessage readHttp(String uri)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
            request.Headers.Add("user-agent",
                    "Mozilla/5.0 (iPhone; CPU iPhone OS 10_3 like Mac OS X)");
            // Send blocks until the response arrives. EnsureSuccessStatusCode throws on any
            // non-success status, so callers receive only successful responses.
            HttpResponseMessage responseMessage = _client.Send(request);
            responseMessage.EnsureSuccessStatusCode();
            return responseMessage;
        }


        public static Stream urlStream(URL url)
        {
            try
            {
                return urlConnection(url).getInputStream();
            }
            catch (Exception e)
            {
                // Any failure, including an unsupported protocol or an HTTP error, becomes an
                // IOException that names the URL and the cause's message. The cause itself is not
                // attached.
                throw new IOException("Failed to open connection to " + url + ": " + e.Message);
            }
        }
    }
}
