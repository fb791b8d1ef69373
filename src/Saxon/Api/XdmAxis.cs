namespace Saxon.Api
{
    /// <summary>The axes along which the nodes related to a node can be enumerated.</summary>
    public enum XdmAxis
    {
        /// <summary>The descendants of the node, in document order.</summary>
        Descendant
    }
}
