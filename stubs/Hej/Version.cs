// Plain stand-in for the core engine's Version: only the members that src/ calls.
using System;

namespace Saxon.Hej
{
    /// <summary>
    /// Product version information and the platform object. The name and version are those of this
    /// build (the name in the product title, the assembly's version); the release dates are known
    /// only to the real engine, so those members throw.
    /// </summary>
    public static class Version
    {
        public static readonly Platform platform = new Platform();

        public static string getProductName()
        {
            return "XML processor";
        }

        public static string getProductVersion()
        {
            return typeof(Version).Assembly.GetName().Version.ToString();
        }

        public static string getReleaseDate()
        {
            throw new NotSupportedException("Release date: known only to the full engine, which this stand-in does not contain");
        }

        public static string getMajorReleaseDate()
        {
            throw new NotSupportedException("Major release date: known only to the full engine, which this stand-in does not contain");
        }
    }
}
