// Plain stand-in for the core engine's StandardURIChecker: only the members that src/ calls.
using System;

namespace Saxon.Hej.lib
{
    /// <summary>Checks whether a string is a valid URI reference (absolute or relative).</summary>
    public class StandardURIChecker
    {
        private static readonly StandardURIChecker theInstance = new StandardURIChecker();

        public static StandardURIChecker getInstance()
        {
            return theInstance;
        }

        public bool isValidURI(string value)
        {
            string v = value.Trim();
            if (v.Length == 0)
            {
                return true;
            }
            // A fragment identifier may not hold a further '#', which .NET lets through
            return v.IndexOf('#') == v.LastIndexOf('#') && Uri.TryCreate(v, UriKind.RelativeOrAbsolute, out _);
        }
    }
}
