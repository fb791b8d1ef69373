/*
 * Each fact calls an EXPath binary function directly, with a null context and the arguments as an
 * array of sequences, and checks the octets or integer it returns. Packing writes a
 * two's-complement integer into a fixed number of octets. Unpacking reads one back from an offset
 * and length. Shifting moves bits within octets of unchanged length. Octets are most significant
 * first unless "LE" is passed as the last argument.
 */
using Saxon.Hej.om;
using Saxon.Hej.value;
using Xunit;
using Bin = Saxon.Eej.functions.extfn.EXPathBinaryFunctionSet;

namespace Tests
{
    /// <summary>The EXPath binary functions: packing, unpacking and shifting octets.</summary>
    public class BinaryFunctionTests
    {
        /// <summary>
        /// Takes the first item of a result as binary and returns its octets; any other item type
        /// fails the cast.
        /// </summary>
        private static byte[] Octets(Sequence result) => ((Base64BinaryValue)result.head()).getBinaryValue();

        private static Sequence Bytes(params byte[] b) => new Base64BinaryValue(b);

        [Fact]
        public void PackIntegerSignExtendsInEitherOrder()
        {
            // -2 in three octets is FF FF FE; with "LE" the same octets come out reversed.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFE }, Octets(new Bin.BinaryPackInteger().call(null, new Sequence[] { new Int64Value(-2), new Int64Value(3) })));
            Assert.Equal(new byte[] { 0xFE, 0xFF, 0xFF }, Octets(new Bin.BinaryPackInteger().call(null, new Sequence[] { new Int64Value(-2), new Int64Value(3), new StringValue("LE") })));
            // Too short a length keeps the low-order octets.
            Assert.Equal(new byte[] { 0x34 }, Octets(new Bin.BinaryPackInteger().call(null, new Sequence[] { new Int64Value(0x1234), new Int64Value(1) })));
        }

        [Fact]
        public void UnpackIntegerReadsTheSignFromTheMostSignificantOctet()
        {
            Sequence packed = Bytes(0x00, 0xFF, 0xFE);
            // Offset 1, length 2 reads FF FE, which is 0xFFFE or -2; with "LE" FE becomes the high
            // octet, giving 0xFEFF or -257; read unsigned, 0xFFFE is 65534.
            Assert.Equal("-2", new Bin.BinaryUnpackInteger().call(null, new Sequence[] { packed, new Int64Value(1), new Int64Value(2) }).head().getStringValue());
            Assert.Equal("-257", new Bin.BinaryUnpackInteger().call(null, new Sequence[] { packed, new Int64Value(1), new Int64Value(2), new StringValue("LE") }).head().getStringValue());
            Assert.Equal("65534", new Bin.BinaryUnpackUnsignedInteger().call(null, new Sequence[] { packed, new Int64Value(1), new Int64Value(2) }).head().getStringValue());
        }

        [Fact]
        public void ShiftMovesBitsAcrossOctetsAndFillsWithZeros()
        {
            // A positive count shifts toward the most significant end and a negative one toward
            // the least: 0x1234 by 4 gives 0x2340, by -4 gives 0x0123, by 8 gives 0x3400, and by
            // 16 clears both octets.
            Assert.Equal(new byte[] { 0x23, 0x40 }, Octets(new Bin.BinaryShift().call(null, new Sequence[] { Bytes(0x12, 0x34), new Int64Value(4) })));
            Assert.Equal(new byte[] { 0x01, 0x23 }, Octets(new Bin.BinaryShift().call(null, new Sequence[] { Bytes(0x12, 0x34), new Int64Value(-4) })));
            Assert.Equal(new byte[] { 0x34, 0x00 }, Octets(new Bin.BinaryShift().call(null, new Sequence[] { Bytes(0x12, 0x34), new Int64Value(8) })));
            Assert.Equal(new byte[] { 0x00, 0x00 }, Octets(new Bin.BinaryShift().call(null, new Sequence[] { Bytes(0x12, 0x34), new Int64Value(16) })));
        }
    }
}
