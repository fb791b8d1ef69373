namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for xsl:result-document: the content is written to a secondary result as a whole, so with respect to the principal result it is grounded. The content arrives through the default (buffering) feed.
    /// </summary>
    public class ResultDocumentAdjunct : ParentConstructorAdjunct
    {
    }
}
