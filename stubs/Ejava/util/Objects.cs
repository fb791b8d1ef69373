// Plain stand-in for the runtime's java.util.Objects: only the members that src/ calls.
namespace Saxon.Ejava.util
{
    /// <summary>
    /// Static checks on object references.
    /// </summary>
    public static class Objects
    {
        /// <summary>Returns obj, or throws NullPointerException when it is null.</summary>
        public static T requireNonNull<T>(T obj)
        {
            if (obj == null)
            {
                throw new Saxon.Ejava.lang.NullPointerException();
            }
            return obj;
        }
    }
}
