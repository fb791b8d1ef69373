// Plain stand-in for the runtime's javax.xml.transform.Result: only the members that src/ calls.
namespace Saxon.Ejavax.xml.transform
{
    /// <summary>
    /// A destination for output, identified by an optional system identifier (its URI).
    /// </summary>
    public interface Result
    {
    }
}
