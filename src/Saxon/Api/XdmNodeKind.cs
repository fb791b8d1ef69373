namespace Saxon.Api
{
    /// <summary>The kinds of node in the XDM data model.</summary>
    public enum XdmNodeKind
    {
        Document,
        Element,
        Attribute,
        Text,
        Comment,
        ProcessingInstruction,
        Namespace
    }
}
