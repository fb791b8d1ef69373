// Plain stand-in for the core engine's NodeName interface: only the members that src/ calls.
namespace Saxon.Hej.om
{
    /// <summary>The name of a node: prefix, namespace URI and local part, perhaps with a name-pool fingerprint.</summary>
    public interface NodeName
    {
        string getPrefix();

        string getURI();

        string getLocalPart();

        string getDisplayName();

        StructuredQName getStructuredQName();

        bool hasFingerprint();

        int getFingerprint();

        int obtainFingerprint(NamePool namePool);

        bool hasURI(string ns) => getURI() == ns;

    }
}
