/*
 * Implements the EXPath Binary function library as one function set: a singleton fills a table of
 * function names, arities, argument types and cardinalities once, in its private constructor, and
 * each entry points to a nested SystemFunction subclass whose call method does the work. Binary
 * arguments arrive as Base64BinaryValue items, are read as byte arrays, and results are built as
 * new arrays wrapped by one(). Shared static helpers do bounds checks, byte-order parsing,
 * digit-string parsing, substring search and fixed-width packing. Functions whose leading argument
 * is optional return the empty sequence when it is empty, and helper checks raise their failures
 * through error().
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.functions;

using Saxon.Hej.functions.registry;
using Saxon.Hej.type;
using Saxon.Hej.om;
using Saxon.Hej.expr;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Hej.z;

using BigInteger = System.Numerics.BigInteger;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using JavaSystem = Saxon.Ejava.lang.System;
using BigIntegerUtils = Saxon.Impl.Helpers.BigIntegerUtils;
using StringUtils = Saxon.Impl.Helpers.StringUtils;
using Utils = Saxon.Impl.Helpers.Utils;
using Saxon.Hej.resource;

namespace Saxon.Eej.functions.extfn
{

    /**
     * Binary support for XPath. A port of http://www.expath.org/spec/binary.
     * This implementation supports full-length numbers on unpacking.
     */
    public class EXPathBinaryFunctionSet : BuiltInFunctionSet
    {
        /// <summary>
        /// Created during type initialization; since the constructor runs init(), the registration
        /// table is filled exactly once and shared by every caller.
        /// </summary>
        private static readonly EXPathBinaryFunctionSet THE_INSTANCE = new EXPathBinaryFunctionSet();


        /// <summary>
        /// The constructor is private, so this shared instance is the only one that can exist.
        /// </summary>
        public static EXPathBinaryFunctionSet getInstance()
        {
            return THE_INSTANCE;
        }

            /**
         * Version of this library, per the spec.
         */
            public const double VERSION = 1.0;

            /**
             * EXPath Binary namespace.
             */
            public new const string NAMESPACE = "http://expath.org/ns/binary";

            /**
             * Conventional prefix to use.
             */
            public new const string PREFIX = "bin";

            /**
             * EXPath Binary namespace for error codes.
             * This is unchanged from the spec.
             */
            public const string ERROR_NAMESPACE = NAMESPACE;

            /**
             * Conventional prefix to use for EXPath Binary namespace for error codes.
             * This is unchanged from the spec.
             */
            public const string ERROR_PREFIX = PREFIX;

            // Default endianness, used where not explicitly stated
            private const string defaultEndianness = "BE";

            // Error codes
            private const string ERROR_DIFFERENT_LENGTH_ARGUMENTS = "differing-length-arguments";
            /// <summary>
            /// The before-start and after-end conditions use the same code string, so callers can
            /// tell them apart only by the message text, not by the error code.
            /// </summary>
            private const string ERROR_INDEX_BEFORE_START = "index-out-of-range";
            private const string ERROR_INDEX_AFTER_END = "index-out-of-range";
            private const string ERROR_NEGATIVE_SIZE = "negative-size";
            private const string ERROR_EMPTY_SEARCH_ITEM = "empty-search-item";
            private const string ERROR_OCTET_RANGE = "octet-out-of-range";
            private const string ERROR_NON_NUMERIC_CHAR = "non-numeric-character";
            private const string ERROR_UNKNOWN_ENCODING = "unknown-encoding";
            private const string ERROR_CONVERSION = "conversion-error";
            private const string ERROR_SIGNIFICANCE_ORDER = "unknown-significance-order";

            /// <summary>
            /// Bit patterns that the pack functions write in place of any NaN input, so every NaN
            /// packs to the same octets whatever its payload bits were.
            /// </summary>
            private const long QUIET_DOUBLE_NAN = unchecked((long)0x7ff8000000000000);
            private const int QUIET_SINGLE_NAN = unchecked((int)0x7fc00000);

            /// <summary>
            /// Private so that getInstance() is the only way in; registration happens here rather
            /// than lazily on first lookup.
            /// </summary>
            private EXPathBinaryFunctionSet()
            {
                init();
            }

            /**
             * Add a function to this function library
             */
            private void init()
            {
                // Each register call names a local function, its arity, the class implementing it,
                // and its result type and cardinality; the chained arg calls declare each
                // parameter by position with its type and cardinality. Optional binary or string
                // inputs are declared OPT with an empty-sequence value, and the call classes
                // themselves also check head() for null and return the empty sequence.
                register("and", 2, typeof(BinaryAnd), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance());
                register("bin", 1, typeof(BinaryBin), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.STRING, OPT, EmptySequence.getInstance());
                register("decode-string", 1, typeof(BinaryDecodeString), BuiltInAtomicType.STRING, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance());
                // decode-string is registered for arities 1 to 4, all backed by
                // BinaryDecodeString, which reads arguments.Length to decide which defaults apply:
                // encoding UTF-8, offset 0, and length running to the end of the data.
                register("decode-string", 2, typeof(BinaryDecodeString), BuiltInAtomicType.STRING, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.STRING, ONE, null);
                register("decode-string", 3, typeof(BinaryDecodeString), BuiltInAtomicType.STRING, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.STRING, ONE, null)
                        .arg(2, BuiltInAtomicType.INTEGER, ONE, null);
                register("decode-string", 4, typeof(BinaryDecodeString), BuiltInAtomicType.STRING, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.STRING, ONE, null)
                        .arg(2, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(3, BuiltInAtomicType.INTEGER, ONE, null);
                register("encode-string", 1, typeof(BinaryEncodeString), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.STRING, OPT, EmptySequence.getInstance());
                register("encode-string", 2, typeof(BinaryEncodeString), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.STRING, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.STRING, ONE, null);
                register("find", 3, typeof(BinaryFind), BuiltInAtomicType.INTEGER, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(2, BuiltInAtomicType.BASE64_BINARY, ONE, null);
                // from-octets takes any number of integers (STAR) and returns exactly one binary,
                // so an empty input sequence yields a zero-length binary rather than the empty
                // sequence.
                register("from-octets", 1, typeof(BinaryFromOctets), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
                        .arg(0, BuiltInAtomicType.INTEGER, STAR, null);
                register("hex", 1, typeof(BinaryHex), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.STRING, OPT, EmptySequence.getInstance());
                register("insert-before", 3, typeof(BinaryInsertBefore), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(2, BuiltInAtomicType.BASE64_BINARY, OPT, null);
                register("join", 1, typeof(BinaryJoin), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, STAR, null);
                // The argument is declared ONE, which lets BinaryLength cast head() directly
                // without a null check.
                register("length", 1, typeof(BinaryLength), BuiltInAtomicType.INTEGER, ONE, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, ONE, EmptySequence.getInstance());
                register("not", 1, typeof(BinaryNot), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance());
                register("octal", 1, typeof(BinaryOctal), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.STRING, OPT, EmptySequence.getInstance());
                register("or", 2, typeof(BinaryOr), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance());
                // The one-argument form has no byte-order argument; endianness() then sees
                // arguments.Length <= 1 and falls back to big-endian.
                register("pack-double", 1, typeof(BinaryPackDouble), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
                        .arg(0, BuiltInAtomicType.DOUBLE, ONE, null);
                register("pack-double", 2, typeof(BinaryPackDouble), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
                        .arg(0, BuiltInAtomicType.DOUBLE, ONE, null)
                        .arg(1, BuiltInAtomicType.STRING, ONE, null);
                register("pack-float", 1, typeof(BinaryPackFloat), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
                        .arg(0, BuiltInAtomicType.FLOAT, ONE, null);
                register("pack-float", 2, typeof(BinaryPackFloat), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
                        .arg(0, BuiltInAtomicType.FLOAT, ONE, null)
                        .arg(1, BuiltInAtomicType.STRING, ONE, null);
                // Unlike the float and double forms, pack-integer has no one-argument version: the
                // octet size must always be given.
                register("pack-integer", 2, typeof(BinaryPackInteger), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
                        .arg(0, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null);
                register("pack-integer", 3, typeof(BinaryPackInteger), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
                        .arg(0, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(2, BuiltInAtomicType.STRING, ONE, null);
                register("pad-left", 2, typeof(BinaryPadLeft), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null);
                register("pad-left", 3, typeof(BinaryPadLeft), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(2, BuiltInAtomicType.INTEGER, ONE, null);
                register("pad-right", 2, typeof(BinaryPadRight), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null);
                register("pad-right", 3, typeof(BinaryPadRight), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(2, BuiltInAtomicType.INTEGER, ONE, null);
                register("part", 2, typeof(BinaryPart), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null);
                register("part", 3, typeof(BinaryPart), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(2, BuiltInAtomicType.INTEGER, ONE, null);
                register("shift", 2, typeof(BinaryShift), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null);
                // to-octets yields one integer per octet, so its result cardinality is STAR; a
                // zero-length binary gives an empty sequence.
                register("to-octets", 1, typeof(BinaryToOctets), BuiltInAtomicType.INTEGER, STAR, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, ONE, null);
                register("unpack-double", 2, typeof(BinaryUnpackDouble), BuiltInAtomicType.DOUBLE, ONE, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, ONE, null)
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null);
                register("unpack-double", 3, typeof(BinaryUnpackDouble), BuiltInAtomicType.DOUBLE, ONE, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, ONE, null)
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(2, BuiltInAtomicType.STRING, ONE, null);
                register("unpack-float", 2, typeof(BinaryUnpackFloat), BuiltInAtomicType.FLOAT, ONE, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, ONE, null)
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null);
                register("unpack-float", 3, typeof(BinaryUnpackFloat), BuiltInAtomicType.FLOAT, ONE, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, ONE, null)
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(2, BuiltInAtomicType.STRING, ONE, null);
                // unpack-integer and unpack-unsigned-integer take data, offset and length, plus an
                // optional byte-order string as argument 3.
                register("unpack-integer", 3, typeof(BinaryUnpackInteger), BuiltInAtomicType.INTEGER, ONE, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, ONE, null)
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(2, BuiltInAtomicType.INTEGER, ONE, null);
                register("unpack-integer", 4, typeof(BinaryUnpackInteger), BuiltInAtomicType.INTEGER, ONE, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, ONE, null)
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(2, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(3, BuiltInAtomicType.STRING, ONE, null);
                register("unpack-unsigned-integer", 3, typeof(BinaryUnpackUnsignedInteger), BuiltInAtomicType.INTEGER, ONE, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, ONE, null)
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(2, BuiltInAtomicType.INTEGER, ONE, null);
                register("unpack-unsigned-integer", 4, typeof(BinaryUnpackUnsignedInteger), BuiltInAtomicType.INTEGER, ONE, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, ONE, null)
                        .arg(1, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(2, BuiltInAtomicType.INTEGER, ONE, null)
                        .arg(3, BuiltInAtomicType.STRING, ONE, null);
                // The only zero-arity function; it returns VERSION as a decimal.
                register("version", 0, typeof(BinaryVersion), BuiltInAtomicType.DECIMAL, ONE, 0);
                register("xor", 2, typeof(BinaryXor), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                        .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance())
                        .arg(1, BuiltInAtomicType.BASE64_BINARY, OPT, EmptySequence.getInstance());
            }

            public override string getNamespace()
            {
                return NAMESPACE;
            }

            public override string getConventionalPrefix()
            {
                return PREFIX;
            }

            /**
             * Utility method to raise an XPath error.
             */
            public static new void error(string message, string code)
            {
                // Builds an XPathException carrying the message and a QName in the binary
                // namespace with the given local code, then throws it. Because this always throws,
                // code placed after a call never runs; callers that must return a value add an
                // unreachable return only to satisfy the compiler.
                XPathException err = new XPathException(message);
                err.setErrorCodeQName(new StructuredQName(ERROR_PREFIX, EXPathBinaryFunctionSet.ERROR_NAMESPACE, code));
                throw err;
            }

            /// <summary>
            /// Wraps a freshly built byte array as the single binary item returned by a function.
            /// </summary>
            private static /*@NotNull*/ Base64BinaryValue one(byte[] result)
            {
                return new Base64BinaryValue(result);
            }

            /// <summary>
            /// Requires offset to point at an existing octet and the section offset..offset+length
            /// to lie inside the data. With 4 octets: offset 3, length 1 passes; offset 4, length 0
            /// fails because offset &gt;= 4; offset 2, length 3 fails because 5 &gt; 4; any
            /// negative offset or length fails first.
            /// </summary>
            private static void checkIndex(/*@NotNull*/ Base64BinaryValue value, int offset, int length)
            {
                if (offset < 0)
                {
                    error("Attempting to retrieve data before the start of a binary data type", ERROR_INDEX_BEFORE_START);
                }
                int len = value.getLengthInOctets();
                if (length < 0) error("Requested length of binary section is negative", ERROR_NEGATIVE_SIZE);
                if (offset >= len)
                {
                    error("Attempting to retrieve data beyond the end of a binary data type; index:" + offset + " data:" + len, ERROR_INDEX_AFTER_END);
                }
                if (offset + length > len)
                {
                    error("Attempting to retrieve data beyond the end of a binary data type; index:" + (offset + length) + " data:" + len, ERROR_INDEX_AFTER_END);
                }
            }

            /// <summary>
            /// Same rules as checkIndex except that offset may equal the data length, which allows
            /// a zero-length section at the very end. With 4 octets, offset 4 and length 0 passes,
            /// giving an empty section or an insertion point after the last octet; offset 5 still
            /// fails.
            /// </summary>
            private static void checkIndexInclusive(/*@NotNull*/ Base64BinaryValue value, int offset, int length)
            {
                if (offset < 0)
                {
                    error("Attempting to retrieve data before the start of a binary data type", ERROR_INDEX_BEFORE_START);
                }
                int len = value.getLengthInOctets();
                if (length < 0) error("Requested length of binary section is negative", ERROR_NEGATIVE_SIZE);
                if (offset > len)
                {
                    error("Attempting to retrieve data beyond the end of a binary data type; index:" + offset + " data:" + len, ERROR_INDEX_AFTER_END);
                }
                if (offset + length > len)
                {
                    error("Attempting to retrieve data beyond the end of a binary data type; index:" + (offset + length) + " data:" + len, ERROR_INDEX_AFTER_END);
                }
            }

            /// <summary>
            /// Bitwise and, or and xor combine octet by octet, so both operands must have the same
            /// number of octets; otherwise a differing-length-arguments error is raised.
            /// </summary>
            private static void checkSameLength(/*@NotNull*/ Base64BinaryValue value1, /*@NotNull*/ Base64BinaryValue value2)
            {
                if (value1.getLengthInOctets() != value2.getLengthInOctets())
                {
                    error("The arguments to a bitwise operation are differing lengths", ERROR_DIFFERENT_LENGTH_ARGUMENTS);
                }
            }

            /**
             * Figure out the endianness requested
             * @param args      Function arguments
             * @param position  Which argument position, or ignored if out of bounds (default endianness used)
             * @return  true if big-endian is requested
             */
            private static bool endianness(Sequence[] args, int position)
            {
                string endianness;
                // When the call has fewer arguments than position + 1, no order was given and
                // big-endian ("BE") is assumed; otherwise the string value of that argument is
                // used.
                if (args.Length <= position)
                {
                    endianness = defaultEndianness;
                }
                else
                {
                    endianness = args[position].head().getStringValue();
                }
                // Comparison ignores case, so "be", "Most-Significant-First" and "BIG-ENDIAN" all
                // select big-endian; the three little-endian spellings below are matched the same
                // way.
                if (StringUtils.stringEqualsIgnoreCase(endianness, defaultEndianness) ||
                        StringUtils.stringEqualsIgnoreCase(endianness, "most-significant-first") ||
                        StringUtils.stringEqualsIgnoreCase(endianness, /* deprecated */ "big-endian"))
                {
                    return true;
                }
                else if (StringUtils.stringEqualsIgnoreCase(endianness, "LE") ||
                        StringUtils.stringEqualsIgnoreCase(endianness, "least-significant-first") ||
                        StringUtils.stringEqualsIgnoreCase(endianness, /* deprecated */ "little-endian"))
                {
                    return false;
                }
                else
                {
                    // Any other string raises unknown-significance-order; the return after it is
                    // never reached because error() always throws.
                    error("Unrecognized octet-order request:" + endianness, ERROR_SIGNIFICANCE_ORDER);
                    return false;
                }
            }

            private static /*@NotNull*/ Base64BinaryValue inputNumber(string s, int @base, int bitLength)
            {
                // Total bits represented by the string: for hex "ABC", 3 × 4 = 12 bits, which
                // rounds up to nOctets = 2.
                int nChars = s.Length * bitLength;
                int eachOctetUses = 8 / bitLength;
                int nOctets = (nChars + 7) / 8;
                // Bits that don't fill a whole octet; these belong to the first octet. For "ABC",
                // 12 % 8 = 4, so the first octet gets one hex digit.
                int bitsInFirst = nChars % 8;

                byte[] data = new byte[nOctets];
                int start = 0;
                // End index of the first chunk. With no leftover bits the first chunk is a full
                // octet's worth of characters (8 binary digits or 2 hex digits); otherwise it is
                // bitsInFirst / bitLength characters, e.g. 4 / 4 = 1 for "ABC".
                int finish = (bitsInFirst == 0) ? eachOctetUses : bitsInFirst / bitLength;
                int octet = 0;
                try
                {
                    while (start < s.Length)
                    {
                        // Parses one chunk in the given radix and stores its low 8 bits. For "ABC"
                        // the chunks are "A" then "BC", giving octets 0A and BC. An empty string
                        // makes nOctets 0 and skips the loop, giving a zero-length binary.
                        data[octet++] = (byte)(Utils.ParseInt(s.Substring(start, finish - start), @base) & 0xFF);
                        start = finish;
                        finish = start + eachOctetUses;
                    }
                }
                catch (NumberFormatException)
                {
                    // A chunk the parser can't read in the given radix becomes a
                    // non-numeric-character error that quotes the whole input string.
                    error("Wrong character in base " + @base + " binary constructor string:" + s, ERROR_NON_NUMERIC_CHAR);
                }
                return one(data);
            }

            /**
             * Find an occurrence of the given target in the subject
             *
             * @param data    subject we are looking in, for example "(16)ABCDE"
             * @param pattern     target we are looking for, for example "(1)0x(2)CD" would be found at 2
             * @param offset      offset to start search from
             * @return            position of found item
             */
            private static int find(byte[] data, byte[] pattern, int offset)
            {
                // Knuth-Morris-Pratt search: the failure table lets the scan fall back within the
                // pattern after a mismatch, so each data octet is examined a bounded number of
                // times and i never moves backwards. The pattern must be non-empty because
                // pattern[0] is read; BinaryFind returns early for an empty search item.
                int[] failure = computeFailure(pattern);
                var j = 0;

                // Searching zero-length data gives -1 (not found) without consulting the pattern.
                if (data.Length == 0) return -1;

                int lenD = data.Length;
                // The scan starts at the caller's offset, and j, the count of pattern octets
                // matched so far, carries across iterations of i.
                for (int i = offset; i < lenD; ++i)
                {
                    // On a mismatch, fall back to the longest prefix of the pattern that is still
                    // a suffix of what has been matched, instead of restarting at pattern[0].
                    while (j > 0 && pattern[j] != data[i])
                    {
                        j = failure[j - 1];
                    }
                    if (pattern[j] == data[i])
                    {
                        j++;
                    }
                    // All pattern octets matched ending at i, so the match began at i -
                    // pattern.Length + 1. Searching 41 42 43 44 45 for 43 44 from offset 0: j
                    // becomes 1 at i = 2 and 2 at i = 3, returning 3 - 2 + 1 = 2.
                    if (j == pattern.Length)
                    {
                        return i - pattern.Length + 1;
                    }
                }
                return -1;
            }

            /// <summary>
            /// failure[i] is the length of the longest proper prefix of pattern[0..i] that is also
            /// a suffix of it. For 41 42 41 42 43 the table is [0, 0, 1, 2, 0]: after "ABAB" the
            /// trailing "AB" repeats the start, and "C" breaks every prefix.
            /// </summary>
            private static int[] computeFailure(byte[] pattern)
            {
                int[] failure = new int[pattern.Length];

                var j = 0;
                for (int i = 1; i < pattern.Length; i++)
                {
                    while (j > 0 && pattern[j] != pattern[i])
                    {
                        j = failure[j - 1];
                    }
                    if (pattern[j] == pattern[i])
                    {
                        j++;
                    }
                    failure[i] = j;
                }

                return failure;
            }

            private static void checkEncoding(string encoding)
            {
                string enc = encoding.ToUpper();
                if (!(
                        enc.Equals("UTF-8") ||
                        enc.Equals("UTF-16") ||
                        enc.Equals("US-ASCII") ||
                        enc.Equals("ASCII") ||
                        enc.Equals("ISO-8859-1")
                    ))
                {
                    error("Unsupported encoding in binary encode/decode:" + encoding, ERROR_UNKNOWN_ENCODING);
                }
            }

            /// <summary>
            /// Writes the low length octets of in1 in the requested order; higher octets are
            /// dropped. For 0x0102 with length 2: big-endian fills from the end, giving 01 02;
            /// little-endian fills from the start, giving 02 01.
            /// </summary>
            private static /*@NotNull*/ Base64BinaryValue pack(long /*not-null*/ in1, int length, bool big)
            {
                var ret = new byte[length];
                var value = in1;
                if (big)
                {
                    while (length > 0)
                    {
                        ret[--length] = unchecked((byte)(value & 0xFF));
                        value >>= 8;
                    }
                }
                else
                {
                    var offset = 0;
                    while (length-- > 0)
                    {
                        ret[offset++] = unchecked((byte)(value & 0xFF));
                        value >>= 8;
                    }
                }
                return new Base64BinaryValue(ret);
            }

            /// <summary>
            /// Builds a non-negative long from length octets starting at offset, treating the first
            /// octet as most significant when big is true. Octets 01 02 read big-endian give 0x0102
            /// = 258, and read little-endian give 0x0201 = 513. Callers keep length at 7 or less,
            /// so the result never reaches the sign bit.
            /// </summary>
            private static long /*@NotNull*/ unpack(byte[] /*@NotNull*/ in1, int offset, int length, bool big)
            {
                long ret = 0;
                if (big)
                {
                    while (length-- > 0)
                    {
                        // ret <<= 8, is vulnerable due to sign
                        ret = (ret << 8) + (in1[offset++] & 0xFF);
                    }
                }
                else
                {
                    // Little-endian reads backwards from the end of the section, so the last octet
                    // becomes the most significant and the shift-and-add step is the same as in
                    // the big-endian branch.
                    var off = offset + length;
                    while (length-- > 0)
                    {
                        ret = (ret << 8) + (in1[--off] & 0xFF);
                    }
                }
                return ret;
            }

            private static byte[] /*@NotNull*/ unpackBytes(byte[] /*@NotNull*/ @in, int offset, int length, bool big, bool unsigned)
            {
                byte[] ret = new byte[length + (unsigned ? 1 : 0)];

                var i = unsigned ? 1 : 0;
                if (big)
                {
                    while (length-- > 0)
                    {
                        ret[i++] = @in[offset++];
                    }
                }
                else
                {
                    var off = offset + length;
                    while (length-- > 0)
                    {
                        ret[i++] = @in[--off];
                    }
                }
                return ret;
            }

            /// <summary>
            /// Octet-wise AND of two equal-length binaries; if either argument is empty the result
            /// is the empty sequence, and differing lengths raise an error before any work is done.
            /// </summary>
            public class BinaryAnd : SystemFunction
            {

                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue value1 = (Base64BinaryValue)arguments[0].head();
                    Base64BinaryValue value2 = (Base64BinaryValue)arguments[1].head();
                    if (value1 == null || value2 == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    checkSameLength(value1, value2);
                    int length = value1.getLengthInOctets();
                    byte[] bytes1 = value1.getBinaryValue();
                    byte[] bytes2 = value2.getBinaryValue();
                    byte[] bytes = new byte[value1.getLengthInOctets()];
                    for (int i = 0; i < length; ++i)
                    {
                        bytes[i] = (byte)(bytes1[i] & bytes2[i]);
                    }
                    return one(bytes);
                }
            }
            /// <summary>
            /// Parses a string of binary digits, one bit per character; "101" gives a single octet
            /// 05, and digits that don't fill a whole octet become the high bits of the first one.
            /// </summary>
            public class BinaryBin : SystemFunction
            {

                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    StringValue value = (StringValue)arguments[0].head();
                    if (value == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    return inputNumber(value.getStringValue(), 2, 1);
                }
            }

            /// <summary>
            /// Decodes a section of the binary as text in the given encoding. Arguments 2 to 4 are
            /// optional, and arguments.Length decides which defaults apply.
            /// </summary>
            public class BinaryDecodeString : SystemFunction
            {

                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue value = (Base64BinaryValue)arguments[0].head();
                    if (value == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    string encoding;
                    if (arguments.Length < 2)
                    {
                        encoding = "UTF-8";
                    }
                    else
                    {
                        encoding = arguments[1].head().getStringValue();
                    }
                    int offset;
                    if (arguments.Length < 3)
                    {
                        offset = 0;
                    }
                    else
                    {
                        offset = (int)((NumericValue)arguments[2].head()).longValue();
                    }
                    int length;
                    if (arguments.Length < 4)
                    {
                        // Without an explicit length, decoding runs from offset to the end: with
                        // 10 octets and offset 3, length is 7.
                        length = value.getLengthInOctets() - offset;
                    }
                    else
                    {
                        length = (int)((NumericValue)arguments[3].head()).longValue();
                    }
                    // The inclusive check lets offset equal the data length with length 0, which
                    // decodes to an empty string rather than raising an error.
                    checkIndexInclusive(value, offset, length);
                    try
                    {
                        return new StringValue(BinaryResource.decode(value.getBinaryValue(), offset, length, encoding));
                    }
                    catch (XPathException err)
                    {
                        // Failures from BinaryResource are rethrown with a binary-namespace code
                        // chosen by message prefix: "Unsupported encoding..." maps to
                        // unknown-encoding, and anything else to conversion-error.
                        err.setErrorCodeQName(new StructuredQName(ERROR_PREFIX, ERROR_NAMESPACE,
                            err.Message.StartsWith("Unsupported encoding") ? ERROR_UNKNOWN_ENCODING : ERROR_CONVERSION));
                        throw;
                    }
                }
            }

            /// <summary>
            /// Encodes a string into octets with the given encoding, UTF-8 when none is given;
            /// encoding failures are recoded the same way as in BinaryDecodeString.
            /// </summary>
            public class BinaryEncodeString : SystemFunction
            {
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    StringValue value = (StringValue)arguments[0].head();
                    if (value == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    string stringValue = ((AtomicValue)value.head()).getStringValue();
                    string encoding;
                    if (arguments.Length < 2)
                    {
                        encoding = "UTF-8";
                    }
                    else
                    {
                        encoding = arguments[1].head().getStringValue();
                    }
                    byte[] bytes;
                    try
                    {
                        bytes = BinaryResource.encode(stringValue, encoding);
                    }
                    catch (XPathException err)
                    {
                        err.setErrorCodeQName(new StructuredQName(ERROR_PREFIX, ERROR_NAMESPACE,
                            err.Message.StartsWith("Unsupported encoding") ? ERROR_UNKNOWN_ENCODING : ERROR_CONVERSION));
                        throw;
                    }
                    return one(bytes);
                }
            }

            /// <summary>
            /// Returns the offset of the first occurrence of the search binary at or after the
            /// given offset, or the empty sequence if there is none.
            /// </summary>
            public class BinaryFind : SystemFunction
            {
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue value1 = (Base64BinaryValue)arguments[0].head();
                    IntegerValue value2 = (IntegerValue)arguments[1].head();
                    int offset = (int)value2.longValue();
                    Base64BinaryValue value3 = (Base64BinaryValue)arguments[2].head();
                    if (value1 == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    byte[] bytes1 = value1.getBinaryValue();
                    // A zero-length search item matches at once: the given offset integer is
                    // returned as it stands, before any range check.
                    if (value3.getLengthInOctets() == 0)
                    {
                        return value2;
                    }
                    // For a non-empty search the offset must name an existing octet, so with 5
                    // octets the offset must be in 0..4; otherwise an index-out-of-range error is
                    // raised.
                    checkIndex(value1, offset, 0);
                    byte[] bytes2 = value3.getBinaryValue();
                    int index = find(bytes1, bytes2, offset);
                    if (index == -1)
                    {
                        return EmptySequence.getInstance();
                    }
                    return new Int64Value(index);
                }
            }

            /// <summary>
            /// The input is materialized first so its item count is known and the byte array can be
            /// sized before filling.
            /// </summary>
            public class BinaryFromOctets : SystemFunction
            {

                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    GroundedValue value = arguments[0].materialize();
                    byte[] data = new byte[value.getLength()];
                    SequenceIterator iterator = value.iterate();
                    Item item;
                    int position = 0;
                    while ((item = iterator.next()) != null)
                    {
                        long integer = ((IntegerValue)item).longValue();
                        // Each integer must be within 0..255; anything else, including a negative
                        // value, raises octet-out-of-range and aborts the whole conversion.
                        if (0 <= integer && integer <= 255)
                        {
                            data[position++] = unchecked((byte)integer);
                        }
                        else
                        {
                            error("Integer outside octet range in binary constructor:" + integer, ERROR_OCTET_RANGE);
                        }
                    }
                    return one(data);
                }
            }

            /// <summary>
            /// Parses hexadecimal digits, four bits per character and two characters per octet; an
            /// odd digit count puts the first digit alone in the leading octet, so "ABC" gives 0A
            /// BC.
            /// </summary>
            public class BinaryHex : SystemFunction
            {

                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    StringValue value = (StringValue)arguments[0].head();
                    if (value == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    return inputNumber(value.getStringValue(), 16, 4);
                }
            }

            /// <summary>
            /// Returns the binary with insertion placed before octet offset. An empty insertion
            /// returns the original value unchanged, and offset may equal the length, which
            /// appends.
            /// </summary>
            public class BinaryInsertBefore : SystemFunction
            {

                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue value = (Base64BinaryValue)arguments[0].head();
                    if (value == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    var sourceLength = value.getLengthInOctets();
                    int offset = (int)((IntegerValue)arguments[1].head()).longValue();
                    Base64BinaryValue insertion = (Base64BinaryValue)arguments[2].head();
                    if (insertion == null)
                    {
                        return value;
                    }
                    checkIndexInclusive(value, offset, 0);
                    var insertLength = insertion.getLengthInOctets();
                    var bytes = new byte[sourceLength + insertLength];
                    // Three copies build the result: octets before offset, then the inserted
                    // octets, then the rest of the source shifted along by insertLength. For 01 02
                    // 03 with offset 1 and insertion FF the result is 01 FF 02 03.
                    JavaSystem.arraycopy(value.getBinaryValue(), 0, bytes, 0, offset);
                    JavaSystem.arraycopy(insertion.getBinaryValue(), 0, bytes, offset, insertLength);
                    JavaSystem.arraycopy(value.getBinaryValue(), offset, bytes, offset + insertLength, sourceLength - offset);
                    return one(bytes);
                }
            }

            /// <summary>
            /// Concatenates all binaries in order. The first pass sums their lengths to size the
            /// array, the second copies each one at a running offset; an empty input gives a
            /// zero-length binary.
            /// </summary>
            public class BinaryJoin : SystemFunction
            {

                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    int nBytesRequired = 0;
                    GroundedValue group = arguments[0].materialize();
                    SequenceIterator iterator = group.iterate();
                    Base64BinaryValue item;
                    while ((item = (Base64BinaryValue)iterator.next()) != null)
                    {
                        nBytesRequired += item.getLengthInOctets();
                    }
                    var bytes = new byte[nBytesRequired];
                    int offset = 0;
                    iterator = group.iterate();
                    while ((item = (Base64BinaryValue)iterator.next()) != null)
                    {
                        int itemLength = item.getLengthInOctets();
                        JavaSystem.arraycopy(item.getBinaryValue(), 0, bytes, offset, itemLength);
                        offset += itemLength;
                    }
                    return one(bytes);
                }
            }

            /// <summary>
            /// Returns the number of octets in the binary; the argument is declared ONE, so head()
            /// is never null here.
            /// </summary>
            public class BinaryLength : SystemFunction
            {
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    return new Int64Value(((Base64BinaryValue)arguments[0].head()).getLengthInOctets());
                }
            }

            /// <summary>
            /// Inverts every bit of every octet; the complement is computed as an int and narrowed
            /// back to a byte, so 0F becomes F0. Empty input gives the empty sequence.
            /// </summary>
            public class BinaryNot : SystemFunction
            {

                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue value = (Base64BinaryValue)arguments[0].head();
                    if (value == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    int length = value.getLengthInOctets();
                    byte[] bytes1 = value.getBinaryValue();
                    byte[] bytes = new byte[length];
                    // The index is advanced inside the loop body by bytes1[i++], which is why the
                    // for header has no increment.
                    for (int i = 0; i < length; )
                    {
                        bytes[i] = (byte)~bytes1[i++];
                    }
                    return one(bytes);
                }
            }

            /// <summary>
            /// Accepts octal digits by first expanding each digit into three binary digits, then
            /// handing the bit string to inputNumber in base 2.
            /// </summary>
            public class BinaryOctal : SystemFunction
            {
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    StringValue value = (StringValue)arguments[0].head();
                    if (value == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    StringBuilder intermediate = new StringBuilder();
                    IntIterator iterator = value.getUnicodeStringValue().codePoints();
                    while (iterator.hasNext())
                    {
                        int Char = iterator.next();
                        // Only the characters '0' to '7' are accepted; the error message reports
                        // the offending code point as a number.
                        if (Char < '0' || Char > '7')
                        {
                            error("Wrong character in base 8 binary constructor string:" + Char, ERROR_NON_NUMERIC_CHAR);
                        }
                        // The digit characters '0' to '7' have codes whose low three bits equal
                        // the digit's value, so testing bits 4, 2 and 1 of the code writes the
                        // digit in binary, most significant bit first.
                        intermediate.append((Char & 4) == 0 ? "0" : "1");
                        intermediate.append((Char & 2) == 0 ? "0" : "1");
                        intermediate.append((Char & 1) == 0 ? "0" : "1");
                    }
                    // For "17" the bit string is "001111", six bits that form a single octet 0F;
                    // leading octal digits that don't fill a whole octet become its high bits.
                    return inputNumber(intermediate.ToString(), 2, 1);
                }
            }

            /// <summary>
            /// Octet-wise OR of two equal-length binaries; empty if either argument is empty, and
            /// differing lengths raise an error.
            /// </summary>
            public class BinaryOr : SystemFunction
            {
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue value1 = (Base64BinaryValue)arguments[0].head();
                    Base64BinaryValue value2 = (Base64BinaryValue)arguments[1].head();
                    if (value1 == null || value2 == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    checkSameLength(value1, value2);
                    int length = value1.getLengthInOctets();
                    byte[] bytes1 = value1.getBinaryValue();
                    byte[] bytes2 = value2.getBinaryValue();
                    byte[] bytes = new byte[value1.getLengthInOctets()];
                    for (int i = 0; i < length; ++i)
                    {
                        bytes[i] = (byte)(bytes1[i] | bytes2[i]);
                    }
                    return one(bytes);
                }
            }

            /// <summary>
            /// Packs a double as its 8-octet IEEE bit pattern in the requested byte order,
            /// big-endian by default.
            /// </summary>
            public class BinaryPackDouble : SystemFunction
            {

                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    DoubleValue in1 = (DoubleValue)arguments[0].head();
                    long value;
                    if (in1.isNaN())
                    {
                        value = QUIET_DOUBLE_NAN;
                    }
                    else
                    {
                        // Every double that is not NaN is packed with its exact bit pattern, so
                        // -0.0 and 0.0 give different octets.
                        value = BitConverter.DoubleToInt64Bits(in1.getDoubleValue());
                    }
                    return pack(value, 8, endianness(arguments, 1));
                }
            }

            /// <summary>
            /// Packs a float as its 4-octet IEEE bit pattern. The int bits are widened to long with
            /// sign extension before packing, but pack keeps only the low 4 octets, so the extended
            /// bits never reach the output.
            /// </summary>
            public class BinaryPackFloat : SystemFunction
            {
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    FloatValue in1 = (FloatValue)arguments[0].head();
                    int value;
                    if (in1.isNaN())
                    {
                        value = QUIET_SINGLE_NAN;
                    }
                    else
                    {
                        value = BitConverter.SingleToInt32Bits(in1.getFloatValue());
                    }
                    return pack(value, 4, endianness(arguments, 1));
                }
            }

            /// <summary>
            /// Packs an arbitrary-size integer into exactly length octets using two's complement;
            /// values too large for the size keep only their low-order octets.
            /// </summary>
            public class BinaryPackInteger : SystemFunction
            {

                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    IntegerValue in1 = (IntegerValue)arguments[0].head();
                    int length = (int)((IntegerValue)arguments[1].head()).longValue();
                    if (length < 0)
                    {
                        error("Requested length of integer packing is negative", ERROR_NEGATIVE_SIZE);
                    }
                    BigInteger big = in1.asBigInteger();
                    // Gives the minimal signed two's-complement form with the most significant
                    // octet first: 256 becomes 01 00, and -1 becomes FF.
                    byte[] source = big.ToByteArray(false, true);
                    byte[] bytes = new byte[length];
                    // A negative value pre-fills the result with FF, so octets beyond the source's
                    // own length sign-extend correctly: -1 packed into 3 octets gives FF FF FF.
                    if (BigIntegerUtils.Signum(big) == -1)
                    {
                        Arrays.fill(bytes, unchecked((byte)0xFF));
                    }
                    // push as far as possible into the bytes array
                    int sourceLength = source.Length;
                    if (endianness(arguments, 2))
                    {
                        // big-endian
                        int copy = Math.Min(sourceLength, length);
                        // Copies the low-order copy octets of the source, right-aligned in the
                        // result. 256 packed into 1 octet copies only source[1], giving 00; 1
                        // packed into 4 gives 00 00 00 01.
                        JavaSystem.arraycopy(source, sourceLength - copy, bytes, length - copy, copy);
                    }
                    else
                    {
                        // little-endian
                        for (int i = 0; i < length && sourceLength > 0;)
                        {
                            // Walks the source from its last (least significant) octet, placing it
                            // first; the loop stops at whichever runs out first, the output size
                            // or the source octets, leaving any remaining octets at their zero or
                            // FF fill.
                            bytes[i++] = source[--sourceLength];
                        }
                    }
                    return one(bytes);
                }
            }

            /// <summary>
            /// Prepends size copies of the padding octet, 0 by default; size 0 returns the input
            /// itself.
            /// </summary>
            public class BinaryPadLeft : SystemFunction
            {
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue value = (Base64BinaryValue)arguments[0].head();
                    if (value == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    int size = (int)((NumericValue)arguments[1].head()).longValue();
                    int padding = 0;
                    if (arguments.Length > 2)
                    {
                        padding = (int)((NumericValue)arguments[2].head()).longValue();
                    }
                    if (size < 0)
                    {
                        error("Pad size is negative", ERROR_NEGATIVE_SIZE);
                        // Never reached because error() always throws; the return exists only so
                        // every path returns a value.
                        return null;
                    }
                    if (padding < 0 || 255 < padding)
                    {
                        error("Integer outside octet range in padding:" + padding, ERROR_OCTET_RANGE);
                        return null;
                    }
                    if (size == 0)
                    {
                        return value;
                    }
                    int length1 = value.getLengthInOctets();
                    byte[] bytes1 = value.getBinaryValue();
                    byte[] bytes = new byte[length1 + size];
                    // A new byte array is already all zeros, so the fill is only needed for a
                    // non-zero padding octet.
                    if (padding != 0)
                    {
                        Arrays.fill(bytes, 0, size, (byte)padding);
                    }
                    // The original octets are copied after the padding: padding 3 octets of FF
                    // onto 01 02 gives FF FF FF 01 02.
                    JavaSystem.arraycopy(bytes1, 0, bytes, size, length1);
                    return one(bytes);
                }
            }

            /// <summary>
            /// Appends size copies of the padding octet after the data, 0 by default; the checks
            /// and their order match BinaryPadLeft.
            /// </summary>
            public class BinaryPadRight : SystemFunction
            {

                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue value = (Base64BinaryValue)arguments[0].head();
                    if (value == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    int size = (int)((NumericValue)arguments[1].head()).longValue();
                    int padding = 0;
                    if (arguments.Length > 2)
                    {
                        padding = (int)((NumericValue)arguments[2].head()).longValue();
                    }
                    if (size < 0)
                    {
                        error("Pad size is negative", ERROR_NEGATIVE_SIZE);
                        return null;
                    }
                    if (padding < 0 || 255 < padding)
                    {
                        error("Integer outside octet range in padding:" + padding, ERROR_OCTET_RANGE);
                        return null;
                    }
                    if (size == 0)
                    {
                        return value;
                    }
                    int length1 = value.getLengthInOctets();
                    byte[] bytes1 = value.getBinaryValue();
                    byte[] bytes = new byte[length1 + size];
                    // Data goes first, then the fill covers indexes length1 up to length1 + size:
                    // 01 02 padded with 2 octets of 00 gives 01 02 00 00.
                    JavaSystem.arraycopy(bytes1, 0, bytes, 0, length1);
                    if (padding != 0)
                    {
                        Arrays.fill(bytes, length1, length1 + size, (byte)padding);
                    }
                    return one(bytes);
                }
            }

            /// <summary>
            /// Extracts length octets starting at offset; when no length is given the section runs
            /// to the end.
            /// </summary>
            public class BinaryPart : SystemFunction
            {
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue value = (Base64BinaryValue)arguments[0].head();
                    if (value == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    int offset = (int)((NumericValue)arguments[1].head()).longValue();
                    int length;
                    if (arguments.Length == 2)
                    {
                        // Math.Max keeps the default length from going negative when offset is
                        // past the end, so that checkIndexInclusive reports the bad offset rather
                        // than a negative size.
                        length = Math.Max(0, value.getLengthInOctets() - offset);
                    }
                    else
                    {
                        length = (int)((NumericValue)arguments[2].head()).longValue();
                    }
                    checkIndexInclusive(value, offset, length);
                    // Asking for the whole binary returns the same value instead of copying it.
                    if (offset == 0 && length == value.getLengthInOctets())
                    {
                        return value;
                    }
                    byte[] bytes = new byte[length];
                    JavaSystem.arraycopy(value.getBinaryValue(), offset, bytes, 0, length);
                    return one(bytes);
                }
            }

            /// <summary>
            /// Shifts the whole binary as one bit string with its length unchanged: positive bits
            /// move toward the start (left), negative toward the end (right), and vacated positions
            /// fill with zero bits. Shifting 12 34 by 4 gives 23 40, by -4 gives 01 23; a shift of
            /// at least 8 × length octets gives all zeros.
            /// </summary>
            public class BinaryShift : SystemFunction
            {
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue value = (Base64BinaryValue)arguments[0].head();
                    if (value == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    int bits = (int)((NumericValue)arguments[1].head()).longValue();
                    if (bits == 0)
                    {
                        return value;
                    }
                    int length = value.getLengthInOctets();
                    byte[] bytes1 = value.getBinaryValue();
                    byte[] bytes = new byte[length];
                    int offset = Math.Abs(bits);
                    // The shift splits into whole octets (nBytes) and remaining bits (nBits): a
                    // shift of 12 moves one whole octet plus 4 bits.
                    int nBytes = offset / 8;
                    int nBits = offset % 8;
                    int i = 0;
                    int j = 0;
                    byte previousBits = 0; // only 0-signed bits are shifted in
                    if (bits > 0)
                    {
                        // Left shift: output octet j takes its bits from source octet i = j +
                        // nBytes, and output positions past the last source octet stay zero.
                        i = nBytes;
                        int antiNBits = 8 - nBits;
                        if (nBits == 0)
                        {
                            while (i < length)
                            {
                                bytes[j++] = bytes1[i++];
                            }
                        }
                        else
                        {
                            while (i < length)
                            {
                                // The high nBits of the next source octet slide into the low end
                                // of the current one; the last octet has no neighbor, so zeros
                                // come in. For 12 34 shifted by 4, the carry into the first octet
                                // is 03, giving 23.
                                byte carry = (i == length - 1) ? (byte)0 : (byte)Utils.unsignedRightShift(bytes1[i + 1], antiNBits);
                                bytes[j] = (byte)(bytes1[i] << nBits | carry);
                                j++;
                                i++;
                            }
                        }
                    }
                    else
                    {
                        // Right shift: the first nBytes output octets stay zero, and output octet
                        // j takes source octet i = j - nBytes.
                        j = nBytes;
                        int antiNBits = 8 - nBits;
                        while (j < length)
                        {
                            // Each output octet is the source octet shifted right by nBits,
                            // combined with the low bits of the previous source octet, which were
                            // kept in previousBits.
                            bytes[j] = (byte)(Utils.unsignedRightShift((int)(bytes1[i] & 0xFF), nBits) | previousBits);
                            // Keeps the bits that drop off this octet, shifted into high position
                            // for the next output octet. When nBits is 0, antiNBits is 8 and
                            // narrowing to a byte leaves 0, so whole-octet shifts carry nothing.
                            previousBits = (byte)((bytes1[i] & 0xFF) << antiNBits);
                            j++;
                            i++;
                        }
                    }
                    return one(bytes);
                }
            }

            /// <summary>
            /// Lists each octet as an unsigned integer 0..255 typed as unsignedByte; the &amp; 0xFF
            /// keeps the values in that range.
            /// </summary>
            public class BinaryToOctets : SystemFunction
            {
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue in1 = (Base64BinaryValue)arguments[0].head();
                    IList<IntegerValue> sequence = new List<IntegerValue>();
                    foreach (var singleByte in in1.getBinaryValue())
                    {
                        sequence.Add(new Int64Value(singleByte & 0xFF, BuiltInAtomicType.UNSIGNED_BYTE));
                    }
                    return SequenceExtent.makeSequenceExtent(sequence);
                }
            }

            /// <summary>
            /// Reads 8 octets at offset as an IEEE double in the requested byte order, big-endian
            /// by default.
            /// </summary>
            public class BinaryUnpackDouble : SystemFunction
            {

                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue value = (Base64BinaryValue)arguments[0].head();
                    int offset = (int)((NumericValue)arguments[1].head()).longValue();
                    int octets = 8;
                    // The 8 octets must lie within the data: with 10 octets, offset 2 is the
                    // largest allowed.
                    checkIndex(value, offset, octets);
                    double unpacked = toDouble(value.getBinaryValue(), offset, octets, endianness(arguments, 2));
                    // Any NaN read from the data is returned as the shared DoubleValue.NaN instead
                    // of a value holding its payload bits.
                    if (!double.IsNaN(unpacked))
                    {
                        return new DoubleValue(unpacked);
                    }
                    return DoubleValue.NaN;
                }
                /// <summary>
                /// Offset and byte order are passed to Utils.bytesToDouble; len is not passed on.
                /// </summary>
                private static double toDouble(byte[] bytes, int offset, int len, bool bigEndian)
                {
                    return Utils.bytesToDouble(bytes, offset, bigEndian);
                }
            }

            public class BinaryUnpackFloat : SystemFunction
            {

                /// <summary>
                /// Reads 4 octets at offset as an IEEE float; range checks and NaN handling follow
                /// BinaryUnpackDouble.
                /// </summary>
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue value = (Base64BinaryValue)arguments[0].head();
                    int offset = (int)((NumericValue)arguments[1].head()).longValue();
                    int octets = 4;
                    checkIndex(value, offset, octets);
                    float unpacked = toFloat(value.getBinaryValue(), offset, octets, endianness(arguments, 2));
                    if (!float.IsNaN(unpacked))
                    {
                        return new FloatValue(unpacked);
                    }
                    return FloatValue.NaN;
                }

                private float toFloat(byte[] bytes, int offset, int len, bool bigEndian)
                {
                    return Utils.bytesToFloat(bytes, offset, bigEndian);
                }
            }

            /// <summary>
            /// Reads length octets at offset as a signed two's-complement integer; sections of up
            /// to 7 octets are decoded in a long, and longer ones through BigInteger.
            /// </summary>
            public class BinaryUnpackInteger : SystemFunction
            {
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue in1 = (Base64BinaryValue)arguments[0].head();
                    int offset = (int)((NumericValue)arguments[1].head()).longValue();
                    int length = (int)((NumericValue)arguments[2].head()).longValue();
                    checkIndex(in1, offset, length);
                    byte[] @in = in1.getBinaryValue();
                    bool bigEnd = endianness(arguments, 3);
                    // the sign bit is in the most significant octet
                    int signIndex = (bigEnd || length == 0) ? offset : offset + length - 1;
                    bool negative = (@in[signIndex] & 0x80) != 0;
                    if (length == 0)
                    {
                        return Int64Value.ZERO;
                    }
                    else if (length > 7)
                    {
                        // Eight or more octets may not fit a long, so these are decoded as a
                        // signed BigInteger.
                        return new BigIntegerValue(bigIntegerFromBytes(offset, length, @in, bigEnd));
                    }
                    // 64bit logic
                    long minusOne = negative ? -1L << (8 * length) : 0L;  // left shifting dribbles in ones
                    // unpack gives the unsigned value, and for negative input minusOne supplies
                    // the sign-extension ones above the 8 × length low bits. One octet FF: unpack
                    // gives 255, minusOne is -1 << 8 = ...FF00, and the OR gives -1. Keeping
                    // length at 7 or less keeps the shift below 64, since C# masks a long shift
                    // count to its low six bits.
                    return new Int64Value(unpack(@in, offset, length, bigEnd) | minusOne);
                }

                /// <summary>
                /// Signed decoding (the false flag) of the section in the given byte order.
                /// </summary>
                private BigInteger bigIntegerFromBytes(int offset, int len, byte[] @in, bool bigEnd)
                {
                    return BigIntegerUtils.FromBytes(@in, offset, len, false, bigEnd);
                }
            }

            /// <summary>
            /// Reads length octets at offset as a non-negative integer. Up to 7 octets (56 bits)
            /// always fit a long without reaching its sign bit, so only longer sections need
            /// BigInteger.
            /// </summary>
            public class BinaryUnpackUnsignedInteger : SystemFunction
            {
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue in1 = (Base64BinaryValue)arguments[0].head();
                    int offset = (int)((NumericValue)arguments[1].head()).longValue();
                    int length = (int)((NumericValue)arguments[2].head()).longValue();
                    checkIndex(in1, offset, length);
                    byte[] @in = in1.getBinaryValue();
                    bool bigEnd = endianness(arguments, 3);
                    checkIndex(in1, offset, length);
                    if (length == 0)
                    {
                        return Int64Value.ZERO;
                    }
                    else if (length > 7)
                    {
                        // Eight or more octets can exceed long.MaxValue when the top bit is set,
                        // so they are decoded as an unsigned BigInteger.
                        return new BigIntegerValue(bigIntegerFromBytes(@in, offset, length, bigEnd));
                    }
                    // 64bit logic
                    return new Int64Value(unpack(@in, offset, length, bigEnd));
                }

                private static BigInteger bigIntegerFromBytes(byte[] @in, int offset, int len, bool bigEnd)
                {
                    return BigIntegerUtils.FromBytes(@in, offset, len, true, bigEnd);
                }
            }

            /// <summary>
            /// Returns the library version constant as an xs:decimal value.
            /// </summary>
            public class BinaryVersion : SystemFunction
            {
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    return new BigDecimalValue(VERSION);
                }
            }

            /// <summary>
            /// Octet-wise XOR of two equal-length binaries; empty if either argument is empty, and
            /// differing lengths raise an error.
            /// </summary>
            public class BinaryXor : SystemFunction
            {
                public override Sequence call(XPathContext context, Sequence[] arguments)
                {
                    Base64BinaryValue value1 = (Base64BinaryValue)arguments[0].head();
                    Base64BinaryValue value2 = (Base64BinaryValue)arguments[1].head();
                    if (value1 == null || value2 == null)
                    {
                        return EmptySequence.getInstance();
                    }
                    checkSameLength(value1, value2);
                    int length = value1.getLengthInOctets();
                    byte[] bytes1 = value1.getBinaryValue();
                    byte[] bytes2 = value2.getBinaryValue();
                    byte[] bytes = new byte[value1.getLengthInOctets()];
                    for (int i = 0; i < length; ++i)
                    {
                        bytes[i] = (byte)(bytes1[i] ^ bytes2[i]);
                    }
                    return one(bytes);
                }
            }

    }
}
