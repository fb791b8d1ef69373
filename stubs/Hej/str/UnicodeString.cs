// Plain stand-in for the core engine's UnicodeString: a string addressed by Unicode code point, built on a .NET string.
using System;
using System.Collections.Generic;
using Saxon.Hej.z;

namespace Saxon.Hej.str
{
    /// <summary>
    /// An immutable string whose length and positions count Unicode code points (not UTF-16 units).
    /// Subclasses hold the text as a .NET string and return it from ToString(); the rest is done here.
    /// </summary>
    public abstract class UnicodeString : IComparable<UnicodeString>
    {
        private int[] codePointArray;

        public abstract override string ToString();

        private int[] cps()
        {
            if (codePointArray == null)
            {
                string s = ToString();
                List<int> list = new List<int>(s.Length);
                for (int i = 0; i < s.Length; i++)
                {
                    if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
                    {
                        list.Add(char.ConvertToUtf32(s[i], s[i + 1]));
                        i++;
                    }
                    else
                    {
                        list.Add(s[i]);
                    }
                }
                codePointArray = list.ToArray();
            }
            return codePointArray;
        }

        /// <summary>The number of code points.</summary>
        public virtual long length()
        {
            return cps().Length;
        }

        public virtual int length32()
        {
            return cps().Length;
        }

        /// <summary>An upper bound for the length, cheap to compute (the UTF-16 length).</summary>
        public virtual long estimatedLength()
        {
            return ToString().Length;
        }

        public virtual bool isEmpty()
        {
            return ToString().Length == 0;
        }

        public virtual int codePointAt(long index)
        {
            return cps()[index];
        }

        /// <summary>The code points from start (inclusive) to end (exclusive).</summary>
        public virtual UnicodeString substring(long start, long end)
        {
            int[] a = cps();
            if (start < 0 || end > a.Length || start > end)
            {
                throw new ArgumentOutOfRangeException(nameof(start));
            }
            return fromCodePoints(a, (int)start, (int)end);
        }

        public virtual UnicodeString substring(long start)
        {
            return substring(start, length());
        }

        public virtual IntIterator codePoints()
        {
            return new IntArraySet.ArrayIterator(cps(), cps().Length);
        }

        /// <summary>A compact copy of this string.</summary>
        public virtual UnicodeString tidy()
        {
            return StringView.tidy(ToString());
        }

        /// <summary>Compares by code point values (not by UTF-16 units).</summary>
        public virtual int compareTo(UnicodeString other)
        {
            int[] a = cps();
            int[] b = other.cps();
            int n = Math.Min(a.Length, b.Length);
            for (int i = 0; i < n; i++)
            {
                if (a[i] != b[i])
                {
                    return a[i] < b[i] ? -1 : 1;
                }
            }
            return a.Length.CompareTo(b.Length);
        }

        public int CompareTo(UnicodeString other)
        {
            return compareTo(other);
        }

        public override bool Equals(object obj)
        {
            return obj is UnicodeString u && u.ToString() == ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        internal static UnicodeString fromCodePoints(int[] a, int start, int end)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(end - start);
            for (int i = start; i < end; i++)
            {
                sb.Append(char.ConvertFromUtf32(a[i]));
            }
            return StringView.of(sb.ToString());
        }
    }
}
