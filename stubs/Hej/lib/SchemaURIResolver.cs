// Plain stand-in for the core engine's SchemaURIResolver interface: only the members that src/ calls.
using Saxon.Ejavax.xml.transform;

namespace Saxon.Hej.lib
{
    /// <summary>Finds the schema documents for a target namespace and location hints.</summary>
    public interface SchemaURIResolver
    {
        void setConfiguration(Configuration config);
        Source[] resolve(string targetNamespace, string baseURI, string[] locations);
    }
}
