// Plain stand-in for the core engine's SimpleTypeIdentityComparison class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for the identity comparison of typed values used by XML Schema for
    /// enumerations: two sequences are identical when they have the same length and each pair of
    /// items has the same primitive type and the same value, as SimpleTypeComparison decides.</summary>
    public sealed class SimpleTypeIdentityComparison : IEqualityComparer<AtomicSequence>
    {
        private static readonly SimpleTypeIdentityComparison THE_INSTANCE = new SimpleTypeIdentityComparison();

        private SimpleTypeIdentityComparison()
        {
        }

        public static SimpleTypeIdentityComparison getInstance()
        {
            return THE_INSTANCE;
        }

        public bool Equals(AtomicSequence a, AtomicSequence b)
        {
            return SimpleTypeComparison.getInstance().equal(a, b);
        }

        public int GetHashCode(AtomicSequence a)
        {
            return SimpleTypeComparison.getInstance().hash(a);
        }
    }
}
