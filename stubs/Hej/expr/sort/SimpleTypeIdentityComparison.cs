// Plain stand-in for the core engine's SimpleTypeIdentityComparison class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for the identity comparison of typed values used by XML Schema for
    /// enumerations: two sequences are identical when they have the same length and each pair of
    /// items has the same primitive type and the same value.</summary>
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

        private static AtomicMatchKey key(AtomicValue v)
        {
            return v.getXPathMatchKey(CodepointCollator.getInstance(), 0);
        }

        public bool Equals(AtomicSequence a, AtomicSequence b)
        {
            List<AtomicValue> x = new List<AtomicValue>(a);
            List<AtomicValue> y = new List<AtomicValue>(b);
            if (x.Count != y.Count)
            {
                return false;
            }
            for (int i = 0; i < x.Count; i++)
            {
                if (x[i].getPrimitiveType() != y[i].getPrimitiveType() || !key(x[i]).Equals(key(y[i])))
                {
                    return false;
                }
            }
            return true;
        }

        public int GetHashCode(AtomicSequence a)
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
