// Plain stand-in for the core engine's NoDynamicContextException: only the members that src/ calls.

namespace Saxon.Hej.trans
{
    /// <summary>Raised when an expression needs a dynamic context that is not available (for example at compile time).</summary>
    public class NoDynamicContextException : XPathException
    {
        public NoDynamicContextException(string message) : base("Dynamic context missing: " + message)
        {
        }
    }
}
