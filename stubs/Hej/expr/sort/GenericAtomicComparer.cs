// Plain stand-in for the core engine's GenericAtomicComparer class: only the members that src/ uses.
using System;
using Saxon.Hej.lib;
using Saxon.Hej.value;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a comparer of atomic values of any type, using a collation for strings.
    /// Strings (and untyped values) are compared with the collation, numbers numerically; comparing
    /// other types needs the full engine.</summary>
    public class GenericAtomicComparer : AtomicComparer
    {
        private readonly StringCollator collator;
        private readonly XPathContext context;

        public GenericAtomicComparer(StringCollator collator, XPathContext context)
        {
            this.collator = collator ?? CodepointCollator.getInstance();
            this.context = context;
        }

        public StringCollator getCollator()
        {
            return collator;
        }

        public AtomicComparer provideContext(XPathContext context)
        {
            return new GenericAtomicComparer(collator, context);
        }

        public int compareAtomicValues(AtomicValue a, AtomicValue b)
        {
            if (a is NumericValue && b is NumericValue)
            {
                return ((NumericValue)a).compareTo((NumericValue)b);
            }
            if (a is StringValue && b is StringValue)
            {
                return collator.compareStrings(a.getUnicodeStringValue(), b.getUnicodeStringValue());
            }
            throw new NotSupportedException("GenericAtomicComparer: comparing " + a.GetType().Name + " with " + b.GetType().Name +
                " needs the full engine, which this stand-in does not contain");
        }

        public bool comparesEqual(AtomicValue a, AtomicValue b)
        {
            if (a is StringValue && b is StringValue)
            {
                return collator.comparesEqual(a.getUnicodeStringValue(), b.getUnicodeStringValue());
            }
            return compareAtomicValues(a, b) == 0;
        }

        public string save()
        {
            throw new NotSupportedException("AtomicComparer.save (export): needs the full engine, which this stand-in does not contain");
        }
    }
}
