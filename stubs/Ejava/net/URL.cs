// Plain stand-in for the runtime's java.net.URL: only the members that src/ calls.
using System;

namespace Saxon.Ejava.net
{
    /// <summary>
    /// An absolute URL, kept as a .NET Uri.
    /// </summary>
    public class URL
    {
        private readonly Uri uri;

        /// <summary>Reads an absolute URL; a relative or malformed one throws UriFormatException.</summary>
        public URL(string spec)
        {
            uri = new Uri(spec, UriKind.Absolute);
        }

        /// <summary>The scheme, in lower case, e.g. "http" or "file".</summary>
        public string getProtocol()
        {
            return uri.Scheme;
        }

        /// <summary>The path; for a "file:" URL, the local file-system path.</summary>
        public string getPath()
        {
            return uri.IsFile ? uri.LocalPath : uri.AbsolutePath;
        }

        public Uri toURI()
        {
            return uri;
        }

        public override string ToString()
        {
            return uri.OriginalString;
        }
    }
}
