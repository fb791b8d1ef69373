// Plain stand-in for the core engine's PackageDetails: only the members that src/ calls.
using Saxon.Hej.style;

namespace Saxon.Hej.trans.packages
{
    /// <summary>What is known about a package in a package library: its name and version and, once loaded, the package.</summary>
    public class PackageDetails
    {
        public VersionedPackageName nameAndVersion;
        public StylesheetPackage loadedPackage;
    }
}
