namespace Saxon.Eej.xsltextn
{
    /// <summary>
    /// Supplies the classes that implement the XSLT extension instructions of one namespace. A
    /// factory is registered with the configuration for its namespace; the stylesheet compiler
    /// asks it for the class of each extension element found in that namespace.
    /// </summary>
    public interface ExtensionElementFactory
    {
        /// <summary>
        /// The class of the style element that implements the extension instruction with this
        /// local name, or null if the name is not an extension instruction of this factory.
        /// </summary>
        System.Type getExtensionClass(string localname);
    }
}
