// Plain stand-in for the core engine's ContextMappingFunction delegate: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a function that maps the context item of a context to a sequence.</summary>
    public delegate SequenceIterator ContextMappingFunction(XPathContext context);
}
