// Plain stand-in for the core engine's UnicodeChar: a UnicodeString of exactly one code point.
namespace Saxon.Hej.str
{
    public class UnicodeChar : UnicodeString
    {
        private readonly int codePoint;

        public UnicodeChar(int codePoint)
        {
            this.codePoint = codePoint;
        }

        public override long length()
        {
            return 1;
        }

        public override int length32()
        {
            return 1;
        }

        public override int codePointAt(long index)
        {
            if (index != 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(index));
            }
            return codePoint;
        }

        public override string ToString()
        {
            return char.ConvertFromUtf32(codePoint);
        }
    }
}
