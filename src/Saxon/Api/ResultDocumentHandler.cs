using System;

namespace Saxon.Api
{
    /// <summary>
    /// Chooses the destination of a secondary result document (xsl:result-document), given its
    /// href as written and the base output URI against which it is resolved.
    /// </summary>
    public delegate IDestination ResultDocumentHandler(string href, Uri baseUri);
}
