// Plain stand-in for the core engine's RegularExpression: only the members that src/ uses.
using System;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;

namespace Saxon.Hej.regex
{
    /// <summary>A compiled regular expression (XSD or XPath dialect).</summary>
    public interface RegularExpression
    {
        /// <summary>True if the regular expression matches the input (an XSD pattern, being anchored, only the whole input).</summary>
        bool matches(UnicodeString input);

        /// <summary>The substrings between the matches, as strings.</summary>
        AtomicIterator tokenize(UnicodeString input);

        /// <summary>Replaces every match by the replacement computed from the matched substring.</summary>
        UnicodeString replaceWith(UnicodeString input, Func<UnicodeString, UnicodeString> replacement);
    }
}
