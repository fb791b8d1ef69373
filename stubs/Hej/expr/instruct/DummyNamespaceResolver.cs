// Plain stand-in for the core engine's DummyNamespaceResolver class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a namespace resolver that knows only the prefixes bound in every context:
    /// "" (no namespace) and "xml".</summary>
    public sealed class DummyNamespaceResolver : NamespaceResolver
    {
        private static readonly DummyNamespaceResolver THE_INSTANCE = new DummyNamespaceResolver();

        private DummyNamespaceResolver()
        {
        }

        public static DummyNamespaceResolver getInstance()
        {
            return THE_INSTANCE;
        }

        public string getURIForPrefix(string prefix, bool useDefault)
        {
            if (prefix.Length == 0)
            {
                return "";
            }
            if (prefix == "xml")
            {
                return "http://www.w3.org/XML/1998/namespace";
            }
            return null;
        }

        public IEnumerator<string> iteratePrefixes()
        {
            return new List<string> { "", "xml" }.GetEnumerator();
        }
    }
}
