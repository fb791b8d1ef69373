// Plain stand-in for the core engine's GenericAtomicComparer class: only the members that src/ uses.
using System;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a comparer of atomic values of any type, using a collation for strings.
    /// Strings (and untyped values) are compared with the collation, numbers numerically, dates, times
    /// and durations by value (a missing timezone taken as the context's implicit one); comparing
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
            if (a is CalendarValue ca && b is CalendarValue cb && a.getPrimitiveType() == b.getPrimitiveType())
            {
                return ordered(a, b, ca.compareTo(cb, context == null ? CalendarValue.MISSING_TIMEZONE : context.getImplicitTimezone()));
            }
            if (a is DurationValue da && b is DurationValue db)
            {
                return ordered(a, b, da.compareTo(db));
            }
            throw new NotSupportedException("GenericAtomicComparer: comparing " + a.GetType().Name + " with " + b.GetType().Name +
                " needs the full engine, which this stand-in does not contain");
        }

        private static int ordered(AtomicValue a, AtomicValue b, int c)
        {
            if (c == SequenceTool.INDETERMINATE_ORDERING)
            {
                throw new XPathException("The values " + a.getStringValue() + " and " + b.getStringValue() + " have no defined order", "XPTY0004");
            }
            return c;
        }

        public bool comparesEqual(AtomicValue a, AtomicValue b)
        {
            if (a is StringValue && b is StringValue)
            {
                return collator.comparesEqual(a.getUnicodeStringValue(), b.getUnicodeStringValue());
            }
            if (a is DurationValue && b is DurationValue)
            {
                return a.Equals(b);
            }
            return compareAtomicValues(a, b) == 0;
        }

        public string save()
        {
            throw new NotSupportedException("AtomicComparer.save (export): needs the full engine, which this stand-in does not contain");
        }
    }
}
