// Plain stand-in for the core engine's UType: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.type
{
    /// <summary>
    /// A set of item kinds (node kinds, primitive atomic types, function items), held as a bit mask;
    /// it is used as a coarse approximation of an item type.
    /// </summary>
    public sealed class UType
    {
        private const int B_DOCUMENT = 1 << 0, B_ELEMENT = 1 << 1, B_ATTRIBUTE = 1 << 2, B_TEXT = 1 << 3,
            B_COMMENT = 1 << 4, B_PI = 1 << 5, B_NAMESPACE = 1 << 6, B_FUNCTION = 1 << 7,
            B_STRING = 1 << 8, B_BOOLEAN = 1 << 9, B_DECIMAL = 1 << 10, B_FLOAT = 1 << 11, B_DOUBLE = 1 << 12,
            B_DURATION = 1 << 13, B_DATE_TIME = 1 << 14, B_DATE = 1 << 15, B_HEX_BINARY = 1 << 16,
            B_BASE64_BINARY = 1 << 17, B_ANY_URI = 1 << 18, B_QNAME = 1 << 19, B_NOTATION = 1 << 20,
            B_UNTYPED_ATOMIC = 1 << 21, B_EXTENSION = 1 << 22, B_OTHER_ATOMIC = 1 << 23,
            B_TIME = 1 << 24, B_G_YEAR = 1 << 25, B_G_YEAR_MONTH = 1 << 26, B_G_MONTH = 1 << 27,
            B_G_MONTH_DAY = 1 << 28, B_G_DAY = 1 << 29;

        private const int NODE_BITS = B_DOCUMENT | B_ELEMENT | B_ATTRIBUTE | B_TEXT | B_COMMENT | B_PI | B_NAMESPACE;
        private const int NUMERIC_BITS = B_DECIMAL | B_FLOAT | B_DOUBLE;
        private const int STRING_LIKE_BITS = B_STRING | B_ANY_URI | B_UNTYPED_ATOMIC;
        private const int ATOMIC_BITS = B_STRING | B_BOOLEAN | NUMERIC_BITS | B_DURATION | B_DATE_TIME | B_DATE
            | B_HEX_BINARY | B_BASE64_BINARY | B_ANY_URI | B_QNAME | B_NOTATION | B_UNTYPED_ATOMIC | B_OTHER_ATOMIC
            | B_TIME | B_G_YEAR | B_G_YEAR_MONTH | B_G_MONTH | B_G_MONTH_DAY | B_G_DAY;

        public static readonly UType VOID = new UType(0);
        public static readonly UType DOCUMENT = new UType(B_DOCUMENT);
        public static readonly UType ELEMENT = new UType(B_ELEMENT);
        public static readonly UType ATTRIBUTE = new UType(B_ATTRIBUTE);
        public static readonly UType TEXT = new UType(B_TEXT);
        public static readonly UType COMMENT = new UType(B_COMMENT);
        public static readonly UType PI = new UType(B_PI);
        public static readonly UType NAMESPACE = new UType(B_NAMESPACE);
        public static readonly UType ANY_NODE = new UType(NODE_BITS);
        public static readonly UType PARENT_NODE_KINDS = new UType(B_DOCUMENT | B_ELEMENT);
        public static readonly UType FUNCTION = new UType(B_FUNCTION);
        public static readonly UType EXTENSION = new UType(B_EXTENSION);
        public static readonly UType STRING = new UType(B_STRING);
        public static readonly UType BOOLEAN = new UType(B_BOOLEAN);
        public static readonly UType DECIMAL = new UType(B_DECIMAL);
        public static readonly UType FLOAT = new UType(B_FLOAT);
        public static readonly UType DOUBLE = new UType(B_DOUBLE);
        public static readonly UType DURATION = new UType(B_DURATION);
        public static readonly UType DATE_TIME = new UType(B_DATE_TIME);
        public static readonly UType DATE = new UType(B_DATE);
        public static readonly UType TIME = new UType(B_TIME);
        public static readonly UType G_YEAR = new UType(B_G_YEAR);
        public static readonly UType G_YEAR_MONTH = new UType(B_G_YEAR_MONTH);
        public static readonly UType G_MONTH = new UType(B_G_MONTH);
        public static readonly UType G_MONTH_DAY = new UType(B_G_MONTH_DAY);
        public static readonly UType G_DAY = new UType(B_G_DAY);
        public static readonly UType HEX_BINARY = new UType(B_HEX_BINARY);
        public static readonly UType BASE64_BINARY = new UType(B_BASE64_BINARY);
        public static readonly UType ANY_URI = new UType(B_ANY_URI);
        public static readonly UType QNAME = new UType(B_QNAME);
        public static readonly UType NOTATION = new UType(B_NOTATION);
        public static readonly UType UNTYPED_ATOMIC = new UType(B_UNTYPED_ATOMIC);
        public static readonly UType NUMERIC = new UType(NUMERIC_BITS);
        public static readonly UType STRING_LIKE = new UType(STRING_LIKE_BITS);
        public static readonly UType ANY_ATOMIC = new UType(ATOMIC_BITS);
        public static readonly UType ANY = new UType(NODE_BITS | ATOMIC_BITS | B_FUNCTION | B_EXTENSION);

        private readonly int bits;

        private UType(int bits)
        {
            this.bits = bits;
        }

        public UType union(UType other)
        {
            return new UType(bits | other.bits);
        }

        public UType intersection(UType other)
        {
            return new UType(bits & other.bits);
        }

        public bool subsumes(UType other)
        {
            return (other.bits & ~bits) == 0;
        }

        public bool overlaps(UType other)
        {
            return (bits & other.bits) != 0;
        }

        /// <summary>The most specific item type that covers every kind in this set.</summary>
        public ItemType toItemType()
        {
            if (bits == 0)
            {
                return ErrorType.getInstance();
            }
            if ((bits & ~ATOMIC_BITS) == 0)
            {
                if ((bits & ~NUMERIC_BITS) == 0 && (bits & (bits - 1)) != 0)
                {
                    return NumericType.getInstance();
                }
                switch (bits)
                {
                    case B_STRING: return BuiltInAtomicType.STRING;
                    case B_BOOLEAN: return BuiltInAtomicType.BOOLEAN;
                    case B_DECIMAL: return BuiltInAtomicType.DECIMAL;
                    case B_FLOAT: return BuiltInAtomicType.FLOAT;
                    case B_DOUBLE: return BuiltInAtomicType.DOUBLE;
                    case B_DURATION: return BuiltInAtomicType.DURATION;
                    case B_DATE_TIME: return BuiltInAtomicType.DATE_TIME;
                    case B_DATE: return BuiltInAtomicType.DATE;
                    case B_TIME: return BuiltInAtomicType.TIME;
                    case B_G_YEAR: return BuiltInAtomicType.G_YEAR;
                    case B_G_YEAR_MONTH: return BuiltInAtomicType.G_YEAR_MONTH;
                    case B_G_MONTH: return BuiltInAtomicType.G_MONTH;
                    case B_G_MONTH_DAY: return BuiltInAtomicType.G_MONTH_DAY;
                    case B_G_DAY: return BuiltInAtomicType.G_DAY;
                    case B_HEX_BINARY: return BuiltInAtomicType.HEX_BINARY;
                    case B_BASE64_BINARY: return BuiltInAtomicType.BASE64_BINARY;
                    case B_ANY_URI: return BuiltInAtomicType.ANY_URI;
                    case B_QNAME: return BuiltInAtomicType.QNAME;
                    case B_NOTATION: return BuiltInAtomicType.NOTATION;
                    case B_UNTYPED_ATOMIC: return BuiltInAtomicType.UNTYPED_ATOMIC;
                    default: return BuiltInAtomicType.ANY_ATOMIC;
                }
            }
            // Sets with node or function kinds come here, and only a set that covers every kind in
            // ANY gives item(). Any other such set throws in this stub, even a single kind such as
            // ELEMENT. Saxon instead returns a node kind test, a test for any node, or item() for
            // such sets.
            if (subsumes(ANY))
            {
                return AnyItemType.getInstance();
            }
            throw new System.NotSupportedException("UType.toItemType for node or function kinds: needs the node tests of the full engine, which this stand-in does not contain");
        }

        /// <summary>True if values of the two single primitive kinds can be compared by a general comparison.</summary>
        private static bool comparableBits(int b1, int b2, bool ordered)
        {
            if (b1 == B_UNTYPED_ATOMIC || b2 == B_UNTYPED_ATOMIC)
            {
                return true;
            }
            if ((b1 & NUMERIC_BITS) != 0 && (b2 & NUMERIC_BITS) != 0)
            {
                return true;
            }
            if ((b1 & STRING_LIKE_BITS) != 0 && (b2 & STRING_LIKE_BITS) != 0)
            {
                return true;
            }
            if (b1 != b2)
            {
                return false;
            }
            if (ordered)
            {
                return b1 != B_QNAME && b1 != B_NOTATION && b1 != B_HEX_BINARY && b1 != B_BASE64_BINARY;
            }
            return true;
        }

        /// <summary>True if every possible pair of values of the two (atomized) types is comparable.</summary>
        public static bool isGenerallyComparable(UType t1, UType t2)
        {
            foreach (int b1 in singleBits(t1.bits))
            {
                foreach (int b2 in singleBits(t2.bits))
                {
                    if (!comparableBits(b1, b2, false))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>True if some pair of values of the two types could be comparable.</summary>
        public static bool isPossiblyComparable(UType t1, UType t2, bool ordered)
        {
            if (((t1.bits | t2.bits) & (NODE_BITS | B_EXTENSION | B_OTHER_ATOMIC)) != 0)
            {
                return true;
            }
            foreach (int b1 in singleBits(t1.bits))
            {
                foreach (int b2 in singleBits(t2.bits))
                {
                    if (comparableBits(b1, b2, ordered))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static IEnumerable<int> singleBits(int bits)
        {
            for (int b = 1; b != 0 && b <= bits; b <<= 1)
            {
                if ((bits & b) != 0)
                {
                    yield return b;
                }
            }
        }

        public override bool Equals(object obj)
        {
            return obj is UType u && u.bits == bits;
        }

        public override int GetHashCode()
        {
            return bits;
        }

        public override string ToString()
        {
            return "UType(0x" + bits.ToString("x") + ")";
        }
    }
}
