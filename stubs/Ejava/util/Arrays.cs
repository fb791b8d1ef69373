// Plain stand-in for the runtime's java.util.Arrays: only the members that src/ calls.
using System.Collections.Generic;

namespace Saxon.Ejava.util
{
    /// <summary>
    /// Static helpers on arrays, handed on to System.Array and the .NET collections.
    /// </summary>
    public static class Arrays
    {
        /// <summary>A list holding the given elements, in order.</summary>
        public static List<T> asList<T>(params T[] a)
        {
            return new List<T>(a);
        }

        /// <summary>
        /// A copy of the array with the new length, truncated or padded with default values.
        /// </summary>
        public static T[] copyOf<T>(T[] original, int newLength)
        {
            T[] copy = new T[newLength];
            global::System.Array.Copy(original, copy, global::System.Math.Min(original.Length, newLength));
            return copy;
        }

        /// <summary>
        /// Searches a sorted array in ordinal (UTF-16 code unit) order: the index of the key when found,
        /// otherwise (-(insertion point) - 1).
        /// </summary>
        public static int binarySearch(string[] a, string key)
        {
            int index = global::System.Array.BinarySearch(a, key, global::System.StringComparer.Ordinal);
            // .NET gives the bitwise complement of the insertion point, which is the same number
            // as Java's -(insertion point) - 1.
            return index;
        }

        /// <summary>True when both arrays are null, or have the same length and equal elements.</summary>
        public static bool Equals<T>(T[] a, T[] b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (a == null || b == null || a.Length != b.Length)
            {
                return false;
            }
            EqualityComparer<T> cmp = EqualityComparer<T>.Default;
            for (int i = 0; i < a.Length; i++)
            {
                if (!cmp.Equals(a[i], b[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static void fill(byte[] a, byte value)
        {
            global::System.Array.Fill(a, value);
        }

        /// <summary>Sets the elements from fromIndex (inclusive) to toIndex (exclusive).</summary>
        public static void fill(byte[] a, int fromIndex, int toIndex, byte value)
        {
            global::System.Array.Fill(a, value, fromIndex, toIndex - fromIndex);
        }
    }
}
