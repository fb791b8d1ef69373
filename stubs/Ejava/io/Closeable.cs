// Plain stand-in for the runtime's java.io.Closeable: only the members that src/ calls.
namespace Saxon.Ejava.io
{
    /// <summary>
    /// Something holding resources that close() releases.
    /// </summary>
    public interface Closeable
    {
    }
}
