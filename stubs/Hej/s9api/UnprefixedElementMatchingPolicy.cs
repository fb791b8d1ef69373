// Plain stand-in for the core engine's UnprefixedElementMatchingPolicy: only the members that src/ calls.

namespace Saxon.Hej.s9api
{
    /// <summary>How an unprefixed element name in a path expression is matched against element names.</summary>
    public enum UnprefixedElementMatchingPolicy
    {
        /// <summary>It matches elements in the default element namespace (the standard rule).</summary>
        DEFAULT_NAMESPACE,
        /// <summary>It matches elements with that local name in any namespace.</summary>
        ANY_NAMESPACE,
        /// <summary>It matches elements in the default element namespace or in no namespace.</summary>
        DEFAULT_NAMESPACE_OR_NONE
    }
}
