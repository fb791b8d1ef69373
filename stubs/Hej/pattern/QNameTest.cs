// Plain stand-in for the core engine's QNameTest interface: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.pattern
{
    /// <summary>A test on a QName (as in the error-name tests of a catch clause).</summary>
    public interface QNameTest
    {
        bool matches(StructuredQName qName);
    }
}
