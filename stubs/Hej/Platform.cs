// Plain stand-in for the core engine's Platform: only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Saxon.Hej
{
    /// <summary>Access to services of the underlying platform (.NET).</summary>
    public class Platform
    {
        /// <summary>Names the runtime the program runs on.</summary>
        public string getPlatformVersion()
        {
            return ".NET " + Environment.Version + " on " + Environment.OSVersion;
        }

        /// <summary>
        /// Opens a resource embedded in this program's assembly whose name ends with the given
        /// file name, or returns null if there is none. Messages about the search are added to the list.
        /// </summary>
        public Stream locateResource(string filename, IList<string> messages)
        {
            Assembly asm = typeof(Platform).Assembly;
            foreach (string name in asm.GetManifestResourceNames())
            {
                if (name == filename || name.EndsWith("." + filename) || name.EndsWith("/" + filename))
                {
                    return asm.GetManifestResourceStream(name);
                }
            }
            messages.Add("Resource " + filename + " is not embedded in " + asm.GetName().Name);
            return null;
        }

        /// <summary>Registers the object models built into the platform; this stand-in has none beyond the native tree.</summary>
        public void registerAllBuiltInObjectModels(Configuration config)
        {
        }
    }
}
