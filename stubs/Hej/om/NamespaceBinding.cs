// Plain stand-in for the core engine's NamespaceBinding: a plain (prefix, URI) value class.
using System;

namespace Saxon.Hej.om
{
    /// <summary>A namespace binding: a prefix ("" for the default namespace) and a URI.</summary>
    public sealed class NamespaceBinding
    {
        private readonly string prefix;
        private readonly string uri;

        public static readonly NamespaceBinding XML = new NamespaceBinding("xml", Saxon.Hej.lib.NamespaceConstant.XML);
        public static readonly NamespaceBinding DEFAULT_UNDECLARATION = new NamespaceBinding("", "");

        public NamespaceBinding(string prefix, string uri)
        {
            this.prefix = prefix ?? "";
            this.uri = uri ?? "";
        }

        public string getPrefix()
        {
            return prefix;
        }

        public string getURI()
        {
            return uri;
        }

        public override bool Equals(object obj)
        {
            return obj is NamespaceBinding b && prefix == b.prefix && uri == b.uri;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(prefix, uri);
        }

        public override string ToString()
        {
            return prefix + "=" + uri;
        }
    }
}
