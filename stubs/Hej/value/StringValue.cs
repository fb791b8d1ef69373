// Plain stand-in for the core engine's StringValue: only the members that src/ uses.
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:string value (or xs:untypedAtomic, or a subtype of xs:string).</summary>
    public class StringValue : AtomicValue
    {
        public static readonly StringValue EMPTY_STRING = new StringValue("");

        protected readonly string value;

        public StringValue(string value)
        {
            this.value = value ?? "";
        }

        public StringValue(UnicodeString value) : this(value == null ? "" : value.ToString())
        {
        }

        /// <summary>A string labelled with the given subtype of xs:string (or xs:untypedAtomic).</summary>
        public StringValue(string value, AtomicType type) : this(value)
        {
            typeLabel = type;
        }

        public StringValue(UnicodeString value, AtomicType type) : this(value)
        {
            typeLabel = type;
        }

        public static StringValue makeStringValue(string value)
        {
            return string.IsNullOrEmpty(value) ? EMPTY_STRING : new StringValue(value);
        }

        public static StringValue makeUntypedAtomic(UnicodeString value)
        {
            return new UntypedAtomicValue(value);
        }

        /// <summary>A string value from a string of characters all in the basic multilingual plane.</summary>
        public static StringValue bmp(string value)
        {
            return new StringValue(value);
        }

        public override BuiltInAtomicType getPrimitiveType()
        {
            return isUntypedAtomic() ? BuiltInAtomicType.UNTYPED_ATOMIC : BuiltInAtomicType.STRING;
        }

        public override bool isUntypedAtomic()
        {
            return typeLabel != null && typeLabel.isSameType(BuiltInAtomicType.UNTYPED_ATOMIC);
        }

        public override string getStringValue()
        {
            return value;
        }

        /// <summary>The length in Unicode code points.</summary>
        public int length32()
        {
            int n = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (!char.IsLowSurrogate(value[i]))
                {
                    n++;
                }
            }
            return n;
        }

        public bool isEmpty()
        {
            return value.Length == 0;
        }

        /// <summary>The items of this one-item sequence from start (0-based) for length items: this value or the empty sequence.</summary>
        public GroundedValue subsequence(int start, int length)
        {
            return start <= 0 && start + length > 0 ? this : (GroundedValue)EmptySequence.getInstance();
        }

        /// <summary>The Unicode code points of the string, as integers.</summary>
        public AtomicIterator iterateCharacters()
        {
            return new CodePointIterator(value);
        }

        private sealed class CodePointIterator : AtomicIterator
        {
            private readonly string s;
            private int pos;

            public CodePointIterator(string s)
            {
                this.s = s;
            }

            public AtomicValue next()
            {
                if (pos >= s.Length)
                {
                    return null;
                }
                int cp = char.ConvertToUtf32(s, pos);
                pos += char.IsSurrogatePair(s, pos) ? 2 : 1;
                return new Int64Value(cp);
            }
        }

        public override bool effectiveBooleanValue()
        {
            return value.Length > 0;
        }

        /// <summary>Under the codepoint collation (or none) the key is the string itself, otherwise the collation key.</summary>
        public override AtomicMatchKey getXPathMatchKey(StringCollator collator, int implicitTimezone)
        {
            if (collator == null || collator is CodepointCollator)
            {
                return new ValueKey(StandardNames.XS_STRING, value);
            }
            return collator.getCollationKey(getUnicodeStringValue());
        }

        public override bool Equals(object obj)
        {
            return obj is StringValue s && s.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }
}
