// Plain stand-in for the runtime's java.lang.ClassLoader: only the members that src/ calls.
namespace Saxon.Ejava.lang
{
    /// <summary>
    /// A class loader, passed through by src/ (which only names the type); it has no members.
    /// </summary>
    public class ClassLoader
    {
    }
}
