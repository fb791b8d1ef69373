// Plain stand-in for the core engine's StringCollator interface: only the members that src/ calls.
using Saxon.Hej.expr.sort;
using Saxon.Hej.str;

namespace Saxon.Hej.lib
{
    /// <summary>A collation: compares strings and makes keys that compare the same way.</summary>
    public interface StringCollator
    {
        string getCollationURI();
        int compareStrings(UnicodeString o1, UnicodeString o2);
        bool comparesEqual(UnicodeString s1, UnicodeString s2);
        AtomicMatchKey getCollationKey(UnicodeString value);
    }
}
