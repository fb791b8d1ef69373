// Plain stand-in for the runtime's javax.xml.transform.OutputKeys: only the members that src/ calls.
namespace Saxon.Ejavax.xml.transform
{
    /// <summary>
    /// Names of standard serialization properties.
    /// </summary>
    public static class OutputKeys
    {
        public const string OMIT_XML_DECLARATION = "omit-xml-declaration";
    }
}
