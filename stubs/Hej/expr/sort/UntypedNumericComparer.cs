// Plain stand-in for the core engine's UntypedNumericComparer class: only the members that src/ uses.
using System;
using Saxon.Hej.lib;
using Saxon.Hej.value;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for the comparer of an untyped atomic value with a number: the untyped value is read as a double.</summary>
    public class UntypedNumericComparer : AtomicComparer
    {
        private static NumericValue asNumber(AtomicValue v)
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
