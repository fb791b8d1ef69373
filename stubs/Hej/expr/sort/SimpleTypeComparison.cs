// Plain stand-in for the core engine's SimpleTypeComparison class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for the comparison of typed values as XML Schema does it (for fixed and default
    /// values, enumerations and identity constraints): two sequences are equal when they have the same
    /// length and each pair of items has the same primitive type (xs:untypedAtomic counting as xs:string)
    /// and the same value (for dates and times, both with a timezone or both without).</summary>
    public sealed class SimpleTypeComparison : IEqualityComparer<AtomicSequence>
    {
        private static readonly SimpleTypeComparison THE_INSTANCE = new SimpleTypeComparison();

        private SimpleTypeComparison()
        {
        }

        public static SimpleTypeComparison getInstance()
        {
            return THE_INSTANCE;
        }

        private static AtomicMatchKey key(AtomicValue v)
        {
            return v.getXPathMatchKey(CodepointCollator.getInstance(), 0);
        }

        /// <summary>The primitive type a value compares as: xs:untypedAtomic (the value of
        /// xs:anySimpleType) compares as xs:string, by its string value.</summary>
        private static BuiltInAtomicType primitive(AtomicValue v)
        {
            return v.isUntypedAtomic() ? BuiltInAtomicType.STRING : v.getPrimitiveType();
        }

        public bool equal(AtomicSequence a, AtomicSequence b)
        {
            List<AtomicValue> x = new List<AtomicValue>(a);
            List<AtomicValue> y = new List<AtomicValue>(b);
            if (x.Count != y.Count)
            {
                return false;
            }
            for (int i = 0; i < x.Count; i++)
            {
                if (primitive(x[i]) != primitive(y[i]) || !key(x[i]).Equals(key(y[i]))
                    || x[i] is CalendarValue c && c.hasTimezone() != ((CalendarValue)y[i]).hasTimezone())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Orders two values of the same primitive type (numbers numerically, strings by code
        /// points, dates, times and durations in XML Schema's partial order, which may give
        /// SequenceTool.INDETERMINATE_ORDERING); ordering other types needs the full engine.</summary>
        public int compareItems(AtomicValue a, AtomicValue b)
        {
            if (a is CalendarValue ca && b is CalendarValue cb && a.getPrimitiveType() == b.getPrimitiveType())
            {
                return ca.compareTo(cb, CalendarValue.MISSING_TIMEZONE);
            }
            if (a is DurationValue da && b is DurationValue db)
            {
                return da.compareTo(db);
            }
            if (a is NumericValue && b is NumericValue)
            {
                return ((NumericValue)a).compareTo((NumericValue)b);
            }
            if (a is StringValue && b is StringValue)
            {
                return CodepointCollator.compareCS(a.getStringValue(), b.getStringValue());
            }
            throw new NotSupportedException("SimpleTypeComparison.compareItems on " + a.GetType().Name +
                " values: needs the full engine, which this stand-in does not contain");
        }

        bool IEqualityComparer<AtomicSequence>.Equals(AtomicSequence a, AtomicSequence b)
        {
            return equal(a, b);
        }

        int IEqualityComparer<AtomicSequence>.GetHashCode(AtomicSequence a)
        {
            return hash(a);
        }

        public int hash(AtomicSequence a)
        {
            int h = 0;
            foreach (AtomicValue v in a)
            {
                h = h * 31 + key(v).GetHashCode();
            }
            return h;
        }
    }
}
