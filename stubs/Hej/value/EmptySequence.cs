// Plain stand-in for the core engine's EmptySequence: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;

namespace Saxon.Hej.value
{
    /// <summary>The empty sequence (a singleton).</summary>
    public sealed class EmptySequence : GroundedValue
    {
        private static readonly EmptySequence INSTANCE = new EmptySequence();

        private EmptySequence()
        {
        }

        public static EmptySequence getInstance()
        {
            return INSTANCE;
        }

        public Item head() => null;
        public SequenceIterator iterate() => EmptyIterator.getInstance();
        public Item itemAt(int n) => null;
        public GroundedValue subsequence(int start, int length) => this;
        public int getLength() => 0;
        public bool effectiveBooleanValue() => false;
        public UnicodeString getUnicodeStringValue() => StringView.of("");
        public string getStringValue() => "";
        public GroundedValue reduce() => this;
        public string toShortString() => "()";

        public override string ToString()
        {
            return "()";
        }    }
}
