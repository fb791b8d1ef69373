// Plain stand-in for the runtime's javax.xml.transform.SourceLocator: only the members that src/ calls.
namespace Saxon.Ejavax.xml.transform
{
    /// <summary>
    /// A position in a source document: its identifiers and line and column numbers (-1 when not
    /// known).
    /// </summary>
    public interface SourceLocator
    {

        string getSystemId();

        int getLineNumber();
    }
}
