using System;
using System.Text;
using Saxon.Hej.@event;
using Saxon.Hej.trans;
using Saxon.Ejavax.xml.transform.stream;

namespace Saxon.Eej.serialize
{
    /// <summary>
    /// The saxon:hexBinary output method: the text content of the result is taken as hexadecimal
    /// digits (two per octet, whitespace ignored) and the octets are written to the output byte stream.
    /// </summary>
    public class HexBinaryEmitter : Base64BinaryEmitter
    {
        public HexBinaryEmitter(StreamResult result, PipelineConfiguration pipe) : base(result, pipe)
        {
        }

        protected override byte[] decode(string text)
        {
            StringBuilder digits = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (!char.IsWhiteSpace(c))
                {
                    digits.Append(c);
                }
            }
            if (digits.Length % 2 != 0)
            {
                throw new XPathException("Output of the hexBinary method has an odd number of hex digits", "SXSE0001");
            }
            try
            {
                return Convert.FromHexString(digits.ToString());
            }
            catch (FormatException)
            {
                throw new XPathException("Output of the hexBinary method contains a character that is not a hex digit", "SXSE0001");
            }
        }
    }
}
