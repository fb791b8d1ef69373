// Plain stand-in for the runtime's java.io.FilenameFilter: only the members that src/ calls.
namespace Saxon.Ejava.io
{
    /// <summary>
    /// Chooses which entries of a directory a listing keeps.
    /// </summary>
    public interface FilenameFilter
    {
        bool accept(File dir, string name);
    }
}
