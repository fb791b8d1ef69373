// Plain stand-in for the core engine's UTF16CharacterSet: only the members that src/ calls.
using Saxon.Hej.z;

namespace Saxon.Hej.serialize.charcode
{
    /// <summary>Helpers for UTF-16 text.</summary>
    public static class UTF16CharacterSet
    {
        /// <summary>The first code point that fails the checker, or -1 if all pass.</summary>
        public static int firstInvalidChar(IntIterator chars, IntPredicateProxy isValid)
        {
            while (chars.hasNext())
            {
                int c = chars.next();
                if (!isValid.test(c))
                {
                    return c;
                }
            }
            return -1;
        }
    }
}
