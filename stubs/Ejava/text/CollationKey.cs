// Plain stand-in for the runtime's java.text.CollationKey: only the members that src/ calls.
namespace Saxon.Ejava.text
{
    /// <summary>
    /// The sort key of a string under some collator; subclasses supply the comparison and the
    /// key bytes.
    /// </summary>
    public abstract class CollationKey
    {
        private readonly string source;

        /// <summary>A key made for the given string.</summary>
        protected CollationKey(string source)
        {
            this.source = source;
        }

        public abstract int compareTo(CollationKey target);

        public abstract byte[] toByteArray();
    }
}
