// Plain stand-in for the core engine's query parameters of a collection URI: only the members that src/ uses.
using System.Text;
using System.Text.RegularExpressions;
using Saxon.Ejava.io;

namespace Saxon.Hej.functions
{
    /// <summary>Parameters of a collection URI; here only the file-name filters made from glob patterns.</summary>
    public class URIQueryParameters
    {
        /// <summary>Make a file-name filter from a glob pattern (* any characters, ? one character).</summary>
        public static FilenameFilter makeGlobFilter(string value)
        {
            StringBuilder sb = new StringBuilder("^");
            foreach (char c in value)
            {
                if (c == '*')
                {
                    sb.Append(".*");
                }
                else if (c == '?')
                {
                    sb.Append('.');
                }
                else
                {
                    sb.Append(Regex.Escape(c.ToString()));
                }
            }
            sb.Append('$');
            return new RegexFilter(new Regex(sb.ToString()));
        }

        /// <summary>A file-name filter that accepts names matching a regular expression.</summary>
        public class RegexFilter : FilenameFilter
        {
            private readonly Regex pattern;

            public RegexFilter(Regex regex)
            {
                pattern = regex;
            }

            public bool accept(File dir, string name)
            {
                return new File(dir, name).isDirectory() || matches(name);
            }

            public bool matches(string name)
            {
                return pattern.IsMatch(name);
            }
        }
    }
}
