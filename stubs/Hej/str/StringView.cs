// Plain stand-in for the core engine's StringView: a UnicodeString view of a .NET string.
namespace Saxon.Hej.str
{
    public class StringView : UnicodeString
    {
        private readonly string value;

        private StringView(string value)
        {
            this.value = value;
        }

        public static StringView of(string value)
        {
            return new StringView(value ?? "");
        }

        /// <summary>A UnicodeString for the string, in the most compact form available.</summary>
        public static UnicodeString tidy(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return EmptyUnicodeString.getInstance();
            }
            return new StringView(value);
        }

        public override string ToString()
        {
            return value;
        }
    }
}
