// Plain stand-in for the core engine's UTF8CharacterSet: only the members that src/ calls.
using System.Text;

namespace Saxon.Hej.serialize.charcode
{
    /// <summary>Helpers for UTF-8 encoding.</summary>
    public static class UTF8CharacterSet
    {
        /// <summary>
        /// Writes the UTF-8 bytes of a character to the array and returns how many there are. A
        /// high surrogate is encoded together with the low surrogate that follows it (four bytes).
        /// </summary>
        public static int getUTF8Encoding(char input, char input2, byte[] encoding)
        {
            string s = char.IsHighSurrogate(input) && char.IsLowSurrogate(input2)
                ? new string(new[] { input, input2 })
                : input.ToString();
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            for (int i = 0; i < bytes.Length; i++)
            {
                encoding[i] = bytes[i];
            }
            return bytes.Length;
        }
    }
}
