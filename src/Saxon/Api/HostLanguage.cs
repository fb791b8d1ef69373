namespace Saxon.Api
{
    /// <summary>The language whose processing is under way: it selects error codes and rules.</summary>
    public enum HostLanguage
    {
        XSLT,
        XQUERY,
        XML_SCHEMA
    }
}
