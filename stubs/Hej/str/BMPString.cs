// Plain stand-in for the core engine's BMPString: a UnicodeString known to contain only BMP characters (no surrogate pairs).
namespace Saxon.Hej.str
{
    public class BMPString : UnicodeString
    {
        private readonly string value;

        private BMPString(string value)
        {
            this.value = value;
        }

        /// <summary>Wraps a string; if it holds surrogate pairs a general StringView is returned instead.</summary>
        public static UnicodeString of(string value)
        {
            foreach (char c in value)
            {
                if (char.IsSurrogate(c))
                {
                    return StringView.of(value);
                }
            }
            return new BMPString(value);
        }

        public override long length()
        {
            return value.Length;
        }

        public override int length32()
        {
            return value.Length;
        }

        public override int codePointAt(long index)
        {
            return value[(int)index];
        }

        public override UnicodeString substring(long start, long end)
        {
            return new BMPString(value.Substring((int)start, (int)(end - start)));
        }

        public override string ToString()
        {
            return value;
        }
    }
}
