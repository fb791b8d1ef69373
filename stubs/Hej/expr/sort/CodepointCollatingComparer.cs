// Plain stand-in for the core engine's CodepointCollatingComparer class: only the members that src/ uses.
using System;
using Saxon.Hej.lib;
using Saxon.Hej.value;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a comparer of string values by code points.</summary>
    public sealed class CodepointCollatingComparer : AtomicComparer
    {
        private static readonly CodepointCollatingComparer THE_INSTANCE = new CodepointCollatingComparer();

        private CodepointCollatingComparer()
        {
        }

        public static CodepointCollatingComparer getInstance()
        {
            return THE_INSTANCE;
        }

        public StringCollator getCollator()
        {
            return CodepointCollator.getInstance();
        }

        public AtomicComparer provideContext(XPathContext context)
        {
            return this;
        }

        public int compareAtomicValues(AtomicValue a, AtomicValue b)
        {
            return CodepointCollator.compareCS(a.getStringValue(), b.getStringValue());
        }

        public bool comparesEqual(AtomicValue a, AtomicValue b)
        {
            return a.getStringValue() == b.getStringValue();
        }

        public string save()
        {
            // This stub always throws, unlike Saxon, whose comparer returns a short code for
            // export.
            throw new NotSupportedException("AtomicComparer.save (export): needs the full engine, which this stand-in does not contain");
        }
    }
}
