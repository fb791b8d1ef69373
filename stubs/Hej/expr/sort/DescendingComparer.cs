// Plain stand-in for the core engine's DescendingComparer class: only the members that src/ uses.
using System;
using Saxon.Hej.lib;
using Saxon.Hej.value;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a comparer that reverses the order of another comparer.</summary>
    public class DescendingComparer : AtomicComparer
    {
        private readonly AtomicComparer baseComparer;

        public DescendingComparer(AtomicComparer baseComparer)
        {
            this.baseComparer = baseComparer;
        }

        public StringCollator getCollator()
        {
            return baseComparer.getCollator();
        }

        public AtomicComparer provideContext(XPathContext context)
        {
            AtomicComparer b = baseComparer.provideContext(context);
            return b == baseComparer ? this : new DescendingComparer(b);
        }

        public int compareAtomicValues(AtomicValue a, AtomicValue b)
        {
            return 0 - baseComparer.compareAtomicValues(a, b);
        }

        public bool comparesEqual(AtomicValue a, AtomicValue b)
        {
            return baseComparer.comparesEqual(a, b);
        }

        public string save()
        {
            throw new NotSupportedException("AtomicComparer.save (export): needs the full engine, which this stand-in does not contain");
        }
    }
}
