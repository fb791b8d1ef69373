// Plain stand-in for the core engine's NamespaceResolver interface: only the members that src/ calls.
using System.Collections.Generic;

namespace Saxon.Hej.om
{
    /// <summary>Maps namespace prefixes to URIs.</summary>
    public interface NamespaceResolver
    {
        /// <summary>The URI for a prefix, or null if not declared; "" is the default namespace,
        /// used only when useDefault is true.</summary>
        string getURIForPrefix(string prefix, bool useDefault);

        /// <summary>All prefixes in scope, "" standing for the default namespace.</summary>
        IEnumerator<string> iteratePrefixes();
    }
}
