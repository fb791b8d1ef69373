// Plain stand-in for the core engine's PackageLibrary: only the members that src/ calls.
using System;
using System.Collections.Generic;
using Saxon.Hej.style;

namespace Saxon.Hej.trans.packages
{
    /// <summary>The packages available to a stylesheet compilation, by name and version.</summary>
    public class PackageLibrary
    {
        private readonly List<PackageDetails> packages = new List<PackageDetails>();

        public void addPackage(PackageDetails details)
        {
            packages.Add(details);
        }

        /// <summary>Adds a compiled package (its name and version are those recorded in the package).</summary>
        public void addPackage(StylesheetPackage package)
        {
            PackageDetails details = new PackageDetails();
            details.loadedPackage = package;
            packages.Add(details);
        }
    }
}
