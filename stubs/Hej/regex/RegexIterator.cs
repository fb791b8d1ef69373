// Plain stand-in for the core engine's RegexIterator: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.str;

namespace Saxon.Hej.regex
{
    /// <summary>Iterates over the matching and non-matching substrings of an input string.</summary>
    public interface RegexIterator : SequenceIterator
    {
        /// <summary>True if the current item is a matching substring.</summary>
        bool isMatching();

        int getNumberOfGroups();

        /// <summary>The value of a captured group of the current match (0 is the whole match).</summary>
        UnicodeString getRegexGroup(int number);
    }
}
