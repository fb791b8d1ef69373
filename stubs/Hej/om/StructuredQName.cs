// Plain stand-in for the core engine's StructuredQName: a plain (prefix, URI, local name) value class.
using System;
using Saxon.Hej.str;
using Saxon.Hej.trans;

namespace Saxon.Hej.om
{
    /// <summary>An expanded QName held as prefix, namespace URI and local part.</summary>
    public class StructuredQName : IComparable<StructuredQName>
    {
        private readonly string prefix;
        private readonly string uri;
        private readonly string localName;

        public StructuredQName(string prefix, string uri, string localName)
        {
            this.prefix = prefix ?? "";
            this.uri = uri ?? "";
            this.localName = localName;
        }

        /// <summary>Parses "{uri}local" (Clark notation); a name without braces is in no namespace.</summary>
        public static StructuredQName fromClarkName(string expandedName)
        {
            if (expandedName.StartsWith("{"))
            {
                int closeBrace = expandedName.IndexOf('}');
                if (closeBrace < 0)
                {
                    throw new ArgumentException("No closing '}' in Clark name");
                }
                return new StructuredQName("", expandedName.Substring(1, closeBrace - 1), expandedName.Substring(closeBrace + 1));
            }
            return new StructuredQName("", "", expandedName);
        }

        /// <summary>Parses "Q{uri}local" (EQName notation), or a plain local name.</summary>
        public static StructuredQName fromEQName(string eqName)
        {
            eqName = eqName.Trim();
            if (eqName.StartsWith("Q{"))
            {
                int closeBrace = eqName.IndexOf('}');
                if (closeBrace < 0)
                {
                    throw new ArgumentException("No closing '}' in EQName");
                }
                return new StructuredQName("", eqName.Substring(2, closeBrace - 2), eqName.Substring(closeBrace + 1));
            }
            if (eqName.StartsWith("{"))
            {
                return fromClarkName(eqName);
            }
            return new StructuredQName("", "", eqName);
        }

        /// <summary>Parses a lexical QName (prefix:local), or an EQName if allowed, resolving the prefix.</summary>
        public static StructuredQName fromLexicalQName(string lexicalName, bool useDefault, bool allowEQName, NamespaceResolver resolver)
        {
            lexicalName = lexicalName.Trim();
            if (allowEQName && lexicalName.StartsWith("Q{"))
            {
                int closeBrace = lexicalName.IndexOf('}');
                if (closeBrace < 0)
                {
                    throw new XPathException("Invalid EQName: closing brace not found", "FOCA0002");
                }
                string local = lexicalName.Substring(closeBrace + 1);
                if (!NameChecker.isValidNCName(local))
                {
                    throw new XPathException("Invalid EQName: local part is not a valid NCName", "FOCA0002");
                }
                return new StructuredQName("", lexicalName.Substring(2, closeBrace - 2), local);
            }
            string[] parts = NameChecker.getQNameParts(lexicalName);
            string uri = resolver.getURIForPrefix(parts[0], useDefault);
            if (uri == null)
            {
                if (NameChecker.isValidNCName(parts[0]))
                {
                    throw new XPathException("Namespace prefix '" + parts[0] + "' has not been declared", "FONS0004");
                }
                throw new XPathException("Invalid namespace prefix '" + parts[0] + "'", "FOCA0002");
            }
            return new StructuredQName(parts[0], uri, parts[1]);
        }

        public string getPrefix()
        {
            return prefix;
        }

        public string getURI()
        {
            return uri;
        }

        public string getLocalPart()
        {
            return localName;
        }

        public bool hasURI(string ns)
        {
            return uri == ns;
        }

        /// <summary>prefix:local, or just local when there is no prefix.</summary>
        public string getDisplayName()
        {
            return prefix.Length == 0 ? localName : prefix + ":" + localName;
        }

        /// <summary>{uri}local, or just local when there is no namespace.</summary>
        public string getClarkName()
        {
            return uri.Length == 0 ? localName : "{" + uri + "}" + localName;
        }

        /// <summary>Q{uri}local.</summary>
        public string getEQName()
        {
            return "Q{" + uri + "}" + localName;
        }

        public StructuredQName getStructuredQName()
        {
            return this;
        }

        public override bool Equals(object other)
        {
            return other is StructuredQName q && localName == q.localName && uri == q.uri;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(localName, uri);
        }

        public int CompareTo(StructuredQName other)
        {
            int c = string.CompareOrdinal(uri, other.uri);
            return c != 0 ? c : string.CompareOrdinal(localName, other.localName);
        }

        public override string ToString()
        {
            return getDisplayName();
        }
    }
}
