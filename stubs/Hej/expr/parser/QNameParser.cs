// Plain stand-in for the core engine's QNameParser class: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for the parser of lexical QNames ("prefix:local", "local") and EQNames
    /// ("Q{uri}local"), resolving prefixes with a namespace resolver.</summary>
    public class QNameParser
    {
        private readonly NamespaceResolver resolver;

        public QNameParser(NamespaceResolver resolver)
        {
            this.resolver = resolver;
        }

        public StructuredQName parse(string lexicalName, string defaultNS)
        {
            string name = lexicalName.Trim();
            if (name.StartsWith("Q{"))
            {
                int close = name.IndexOf('}');
                if (close < 0)
                {
                    throw new XPathException("Invalid EQName " + name + ": no closing brace", "XPST0003");
                }
                return new StructuredQName("", name.Substring(2, close - 2), name.Substring(close + 1));
            }
            int colon = name.IndexOf(':');
            if (colon < 0)
            {
                return new StructuredQName("", defaultNS ?? "", name);
            }
            string prefix = name.Substring(0, colon);
            string local = name.Substring(colon + 1);
            string uri = resolver == null ? null : resolver.getURIForPrefix(prefix, false);
            if (uri == null)
            {
                throw new XPathException("Namespace prefix '" + prefix + "' has not been declared", "XPST0081");
            }
            return new StructuredQName(prefix, uri, local);
        }
    }
}
