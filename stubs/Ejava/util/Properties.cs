// Plain stand-in for the runtime's java.util.Properties: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Impl.Helpers;

namespace Saxon.Ejava.util
{
    /// <summary>
    /// A table of string properties (name to value), kept in a .NET dictionary.
    /// </summary>
    public class Properties : Dictionary<string, string>
    {
        /// <summary>The value of the property, or null when it is not set.</summary>
        public string getProperty(string key)
        {
            return TryGetValue(key, out string value) ? value : null;
        }

        /// <summary>Sets the property and returns its previous value (null if none).</summary>
        public string setProperty(string key, string value)
        {
            return MapUtils.Put(this, key, value);
        }

        /// <summary>The names of all properties that are set.</summary>
        public ISet<string> stringPropertyNames()
        {
            return MapUtils.KeySet(this);
        }

        public void clear()
        {
            Clear();
        }
    }
}
