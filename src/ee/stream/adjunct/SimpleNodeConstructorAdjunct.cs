namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for instructions that construct a node with simple content (attribute, text,
    /// comment, processing instruction, namespace). The content is read whole, so the constructed node
    /// is grounded; the sweep is that of the content. The content arrives through the default
    /// (buffering) feed.
    /// </summary>
    public class SimpleNodeConstructorAdjunct : ParentConstructorAdjunct
    {
    }
}
