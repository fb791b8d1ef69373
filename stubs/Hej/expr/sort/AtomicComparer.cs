// Plain stand-in for the core engine's AtomicComparer interface: only the members that src/ uses.
using Saxon.Hej.lib;
using Saxon.Hej.value;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for an object that compares atomic values (for sorting and for equality).</summary>
    public interface AtomicComparer
    {
        StringCollator getCollator();
        AtomicComparer provideContext(XPathContext context);
        int compareAtomicValues(AtomicValue a, AtomicValue b);
        bool comparesEqual(AtomicValue a, AtomicValue b);
        string save();
    }
}
