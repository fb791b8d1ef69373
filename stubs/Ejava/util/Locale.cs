// Plain stand-in for the runtime's java.util.Locale: only the members that src/ calls.
namespace Saxon.Ejava.util
{
    /// <summary>
    /// A language with an optional country; its string form joins them with "_", e.g. "en_US".
    /// </summary>
    public class Locale
    {
        private readonly string language;
        private readonly string country;

        public override string ToString()
        {
            return country.Length > 0 ? language + "_" + country : language;
        }
    }
}
