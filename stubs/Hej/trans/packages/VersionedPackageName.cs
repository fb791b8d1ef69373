// Plain stand-in for the core engine's VersionedPackageName: only the members that src/ calls.

namespace Saxon.Hej.trans.packages
{
    /// <summary>The name and version of an XSLT package.</summary>
    public class VersionedPackageName
    {
        public readonly string packageName;
        public readonly string packageVersion;

        public VersionedPackageName(string packageName, string version)
        {
            this.packageName = packageName;
            packageVersion = version;
        }

        public override string ToString()
        {
            return packageName + " (" + packageVersion + ")";
        }
    }
}
