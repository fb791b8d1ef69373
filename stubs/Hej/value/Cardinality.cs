// Plain stand-in for the core engine's Cardinality: only the members that src/ uses.
using Saxon.Hej.expr;

namespace Saxon.Hej.value
{
    /// <summary>
    /// Operations on cardinalities, held as the StaticProperty bit set
    /// ALLOWS_ZERO | ALLOWS_ONE | ALLOWS_MANY.
    /// </summary>
    public static class Cardinality
    {
        public static bool allowsMany(int cardinality)
        {
            return (cardinality & StaticProperty.ALLOWS_MANY) != 0;
        }

        public static bool allowsZero(int cardinality)
        {
            return (cardinality & StaticProperty.ALLOWS_ZERO) != 0;
        }

        /// <summary>True if the expression's static cardinality allows more than one item.</summary>
        public static bool expectsMany(Expression expression)
        {
            return allowsMany(expression.getCardinality());
        }

        /// <summary>The cardinality of a sequence that is one of two sequences.</summary>
        public static int union(int c1, int c2)
        {
            int r = c1 | c2;
            // one-or-more or zero-or-one combined with empty is not the same as zero-or-more
            if (r == (StaticProperty.ALLOWS_MANY | StaticProperty.ALLOWS_ZERO))
            {
                r = StaticProperty.ALLOWS_ZERO_OR_MORE;
            }
            return r;
        }

        /// <summary>The cardinality of the concatenation of two sequences.</summary>
        public static int sum(int c1, int c2)
        {
            int min = Min(c1) + Min(c2);
            int max = Max(c1) + Max(c2);
            return fromMinMax(min, max);
        }

        /// <summary>The cardinality of c1 repetitions of a sequence of cardinality c2.</summary>
        public static int multiply(int c1, int c2)
        {
            if (c1 == StaticProperty.EMPTY || c2 == StaticProperty.EMPTY)
            {
                return StaticProperty.EMPTY;
            }
            int min = Min(c1) * Min(c2);
            int max = Max(c1) * Max(c2);
            return fromMinMax(min, max);
        }

        // minimum and maximum sizes: 0, 1 or 2 (standing for "more than one")
        private static int Min(int c)
        {
            return (c & StaticProperty.ALLOWS_ZERO) != 0 ? 0 : (c & StaticProperty.ALLOWS_ONE) != 0 ? 1 : 2;
        }

        private static int Max(int c)
        {
            return (c & StaticProperty.ALLOWS_MANY) != 0 ? 2 : (c & StaticProperty.ALLOWS_ONE) != 0 ? 1 : 0;
        }

        private static int fromMinMax(int min, int max)
        {
            min = System.Math.Min(min, 2);
            max = System.Math.Min(max, 2);
            int r = 0;
            if (min == 0)
            {
                r |= StaticProperty.ALLOWS_ZERO;
            }
            if (min <= 1 && max >= 1)
            {
                r |= StaticProperty.ALLOWS_ONE;
            }
            if (max >= 2)
            {
                r |= StaticProperty.ALLOWS_MANY;
            }
            return r;
        }
    }
}
