namespace Saxon.Eej.ee.stream
{
    /// <summary>
    /// The streaming posture of an expression: how the items it delivers relate to the streamed input.
    /// GROUNDED items are ordinary values; STRIDING nodes follow each other in document order with no
    /// nesting; CRAWLING nodes are in document order but may nest; CLIMBING nodes are ancestors or
    /// attributes of the context node; ROAMING means the expression is not streamable. UNSPECIFIED is
    /// used where no posture has been set.
    /// </summary>
    public enum Posture
    {
        GROUNDED,
        CLIMBING,
        STRIDING,
        CRAWLING,
        ROAMING,
        UNSPECIFIED
    }
}
