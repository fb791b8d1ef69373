// Plain stand-in for the core engine's GroundedValue interface: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.str;

namespace Saxon.Hej.om
{
    /// <summary>A sequence whose items are all held in memory.</summary>
    public interface GroundedValue : Sequence
    {
        Item itemAt(int n);

        GroundedValue subsequence(int start, int length);

        int getLength();

        bool effectiveBooleanValue();

        UnicodeString getUnicodeStringValue();

        string getStringValue();

        GroundedValue reduce();

        string toShortString();

        IEnumerable<Item> asIterable()
        {
            SequenceIterator iter = iterate();
            Item item;
            while ((item = iter.next()) != null)
            {
                yield return item;
            }
        }
    }
}
