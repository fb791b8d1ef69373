// Plain stand-in for the core engine's NumericComparer class: only the members that src/ uses.
using System;
using Saxon.Hej.lib;
using Saxon.Hej.value;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a comparer of numeric values; untyped and string values are first read as numbers.</summary>
    public class NumericComparer : AtomicComparer
    {
        private static readonly NumericComparer THE_INSTANCE = new NumericComparer();

        protected NumericComparer()
        {
        }

        public static NumericComparer getInstance()
        {
            return THE_INSTANCE;
        }

        protected virtual NumericValue asNumber(AtomicValue v)
        {
            return v is NumericValue ? (NumericValue)v : NumericValue.parseNumber(v.getStringValue());
        }

        public StringCollator getCollator()
        {
            return null;
        }

        public AtomicComparer provideContext(XPathContext context)
        {
            return this;
        }

        public int compareAtomicValues(AtomicValue a, AtomicValue b)
        {
            return asNumber(a).compareTo(asNumber(b));
        }

        public bool comparesEqual(AtomicValue a, AtomicValue b)
        {
            NumericValue na = asNumber(a);
            NumericValue nb = asNumber(b);
            return !na.isNaN() && !nb.isNaN() && na.compareTo(nb) == 0;
        }

        public string save()
        {
            throw new NotSupportedException("AtomicComparer.save (export): needs the full engine, which this stand-in does not contain");
        }
    }
}
