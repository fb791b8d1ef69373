// Plain stand-in for the runtime's javax.xml.transform.Source: only the members that src/ calls.
namespace Saxon.Ejavax.xml.transform
{
    /// <summary>
    /// An input to a parser or processor, identified by an optional system identifier (its URI).
    /// </summary>
    public interface Source
    {
        void setSystemId(string systemId);

        string getSystemId();
    }
}
