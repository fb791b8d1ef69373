// Plain stand-in for the core engine's CollectionFinder: only the members that src/ calls.
using Saxon.Hej.expr;

namespace Saxon.Hej.lib
{
    /// <summary>Finds the collection named by a URI (for fn:collection and fn:uri-collection).</summary>
    public delegate ResourceCollection CollectionFinder(XPathContext context, string collectionURI);
}
