using System;
using System.Collections.Generic;
using System.Text;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// One row of an identity-constraint table: the values of the fields of one node selected by
    /// the selector of a key, unique or keyref constraint, in the order of the fields. It is the key
    /// of the table kept by a selector watch, so two rows that hold equal key values are the same
    /// entry. Values are equal when they belong to the same primitive type (the integer types
    /// count as decimals, untyped values as strings) and are equal in value; a date or time with a
    /// timezone never equals one without. A list-valued field is equal when it has the same number
    /// of items and these are pairwise equal.
    /// </summary>
    public sealed class ValueEntry
    {
        private readonly AtomicSequence[] row;
        private readonly object[][] keys;
        private readonly int hash;

        /// <summary>
        /// Creates the entry for a row of key values, one atomic sequence per field.
        /// </summary>
        /// <param name="row">the values of the fields, in the order of the fields</param>
        public ValueEntry(AtomicSequence[] row)
        {
            this.row = row;
            keys = new object[row.Length][];
            HashCode h = new HashCode();
            h.Add(row.Length);
            for (int i = 0; i < row.Length; i++)
            {
                List<object> fieldKeys = new List<object>(1);
                if (row[i] != null)
                {
                    foreach (AtomicValue v in row[i])
                    {
                        object k = comparisonKey(v);
                        fieldKeys.Add(k);
                        h.Add(k);
                    }
                }
                keys[i] = fieldKeys.ToArray();
                h.Add(keys[i].Length);
            }
            hash = h.ToHashCode();
        }

        private static object comparisonKey(AtomicValue v)
        {
            int family = v.getPrimitiveType().getFingerprint();
            if (family == StandardNames.XS_INTEGER)
            {
                family = StandardNames.XS_DECIMAL;
            }
            else if (family == StandardNames.XS_UNTYPED_ATOMIC)
            {
                family = StandardNames.XS_STRING;
            }
            bool timezoned = v is CalendarValue cv && cv.hasTimezone();
            AtomicMatchKey key = v.getXPathMatchKey(CodepointCollator.getInstance(), CalendarValue.MISSING_TIMEZONE);
            return (family, timezoned, key);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (!(obj is ValueEntry other) || other.hash != hash || other.keys.Length != keys.Length)
            {
                return false;
            }
            for (int i = 0; i < keys.Length; i++)
            {
                object[] a = keys[i];
                object[] b = other.keys[i];
                if (a.Length != b.Length)
                {
                    return false;
                }
                for (int j = 0; j < a.Length; j++)
                {
                    if (!a[j].Equals(b[j]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return hash;
        }

        /// <summary>
        /// The key values for messages: the value of a single field in quotes, the values of
        /// several fields as a parenthesized list; the items of a list-valued field are separated
        /// by spaces.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (row.Length != 1)
            {
                sb.Append('(');
            }
            for (int i = 0; i < row.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }
                sb.Append('"');
                bool first = true;
                if (row[i] != null)
                {
                    foreach (AtomicValue v in row[i])
                    {
                        if (!first)
                        {
                            sb.Append(' ');
                        }
                        sb.Append(v.getStringValue());
                        first = false;
                    }
                }
                sb.Append('"');
            }
            if (row.Length != 1)
            {
                sb.Append(')');
            }
            return sb.ToString();
        }
    }
}
