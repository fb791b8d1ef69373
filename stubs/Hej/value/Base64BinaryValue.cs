// Plain stand-in for the core engine's Base64BinaryValue: only the members that src/ uses.
using System;
using System.Linq;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:base64Binary value: a byte array.</summary>
    public class Base64BinaryValue : AtomicValue
    {
        private readonly byte[] binaryValue;

        public Base64BinaryValue(byte[] value)
        {
            binaryValue = value;
        }

        /// <summary>Decodes the lexical form (whitespace allowed); FORG0001 if it is not valid base64, or if the padding bits
        /// (the low bits of the last character before "=") are not zero, so that it does not encode back the same.</summary>
        public Base64BinaryValue(Saxon.Hej.str.UnicodeString lexical)
        {
            try
            {
                string text = Whitespace.collapseWhitespace(lexical.ToString()).Replace(" ", "");
                binaryValue = Convert.FromBase64String(text);
                if (Convert.ToBase64String(binaryValue) != text)
                {
                    throw new FormatException("The padding bits are not zero");
                }
            }
            catch (FormatException)
            {
                throw new Saxon.Hej.trans.XPathException("Invalid base64Binary value \"" + lexical + "\"", "FORG0001");
            }
        }

        public byte[] getBinaryValue() => binaryValue;
        public int getLengthInOctets() => binaryValue.Length;
        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.BASE64_BINARY;
        public override string getStringValue() => Convert.ToBase64String(binaryValue);

        public override bool Equals(object obj)
        {
            return obj is Base64BinaryValue b && b.binaryValue.SequenceEqual(binaryValue);
        }

        public override int GetHashCode()
        {
            return getStringValue().GetHashCode();
        }
    }
}
