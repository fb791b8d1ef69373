// Plain stand-in for the core engine's HexBinaryValue: only the members that src/ uses.
using System;
using System.Linq;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:hexBinary value: a byte array.</summary>
    public class HexBinaryValue : AtomicValue
    {
        private readonly byte[] binaryValue;

        public HexBinaryValue(byte[] value)
        {
            binaryValue = value;
        }

        public byte[] getBinaryValue() => binaryValue;
        public int getLengthInOctets() => binaryValue.Length;
        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.HEX_BINARY;
        public override string getStringValue() => Convert.ToHexString(binaryValue);

        public override bool Equals(object obj)
        {
            return obj is HexBinaryValue b && b.binaryValue.SequenceEqual(binaryValue);
        }

        public override int GetHashCode()
        {
            return getStringValue().GetHashCode();
        }
    }
}
