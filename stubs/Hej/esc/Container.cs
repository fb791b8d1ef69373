// Plain stand-in for the core engine's push-API Container: only the members that src/ calls.
namespace Saxon.Hej.esc
{
    /// <summary>A document or element under construction, to which child elements can be added.</summary>
    public interface Container
    {
        /// <summary>Sets the namespace for element names added from here on (the default namespace).</summary>
        void setDefaultNamespace(string uri);

        /// <summary>Starts a child element, closing any child still open.</summary>
        Element element(string name);

        /// <summary>Finishes this node (and any child still open).</summary>
        void close();
    }
}
