// Plain stand-in for the core engine's BigIntegerValue: only the members that src/ uses.
using System.Numerics;

namespace Saxon.Hej.value
{
    /// <summary>An integer value held as a BigInteger.</summary>
    public class BigIntegerValue : IntegerValue
    {
        private readonly BigInteger value;

        public BigIntegerValue(BigInteger value)
        {
            this.value = value;
        }

        public override BigInteger asBigInteger() => value;

        /// <summary>The value as a long; FOCA0003 if it does not fit.</summary>
        public override long longValue()
        {
            if (value < long.MinValue || value > long.MaxValue)
            {
                throw new Saxon.Hej.trans.XPathException("Integer value " + value + " is too large for this operation", "FOCA0003");
            }
            return (long)value;
        }
    }
}
