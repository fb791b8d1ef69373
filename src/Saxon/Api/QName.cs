using System;
using Saxon.Hej.om;

namespace Saxon.Api
{
    /// <summary>
    /// An expanded name: a namespace URI (empty for no namespace), a local name and a prefix that
    /// is kept for display only. Two names are equal when their URIs and local names are equal.
    /// </summary>
    public sealed class QName
    {
        private readonly StructuredQName sqName;

        /// <summary>Make a name from a namespace URI and a lexical name ("local" or "prefix:local").</summary>
        public QName(string uri, string lexical)
        {
            uri = uri ?? "";
            int colon = lexical.IndexOf(':');
            if (colon < 0)
            {
                sqName = new StructuredQName("", uri, lexical);
            }
            else
            {
                sqName = new StructuredQName(lexical.Substring(0, colon), uri, lexical.Substring(colon + 1));
            }
        }

        /// <summary>Make a name from a prefix, a namespace URI and a local name.</summary>
        public QName(string prefix, string uri, string local)
        {
            sqName = new StructuredQName(prefix ?? "", uri ?? "", local);
        }

        /// <summary>Wrap a name of the engine.</summary>
        public QName(StructuredQName name)
        {
            sqName = name ?? throw new ArgumentNullException(nameof(name));
        }

        /// <summary>
        /// Make a name from Clark notation: "{uri}local", or just "local" for a name in no
        /// namespace.
        /// </summary>
        public static QName FromClarkName(string expandedName)
        {
            if (expandedName == null)
            {
                throw new ArgumentNullException(nameof(expandedName));
            }
            if (expandedName.Length > 0 && expandedName[0] == '{')
            {
                int close = expandedName.IndexOf('}');
                if (close < 0)
                {
                    throw new ArgumentException("No closing '}' in Clark name " + expandedName);
                }
                string uri = expandedName.Substring(1, close - 1);
                string local = expandedName.Substring(close + 1);
                return new QName("", uri, local);
            }
            return new QName("", "", expandedName);
        }

        public string Prefix => sqName.getPrefix();

        public string Uri => sqName.getURI();

        public string LocalName => sqName.getLocalPart();

        /// <summary>The name in Clark notation, "{uri}local", or "local" when there is no namespace.</summary>
        public string ClarkName
        {
            get
            {
                string uri = Uri;
                return uri.Length == 0 ? LocalName : "{" + uri + "}" + LocalName;
            }
        }

        /// <summary>The name as the engine holds it.</summary>
        public StructuredQName GetStructuredQName()
        {
            return sqName;
        }

        public override bool Equals(object other)
        {
            return other is QName q && q.Uri == Uri && q.LocalName == LocalName;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Uri, LocalName);
        }

        /// <summary>The lexical form: "prefix:local", or "local" when there is no prefix.</summary>
        public override string ToString()
        {
            string prefix = Prefix;
            return string.IsNullOrEmpty(prefix) ? LocalName : prefix + ":" + LocalName;
        }
    }
}
