// Plain stand-in for the core engine's NumericComparer11 class: only the members that src/ uses.

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for the numeric comparer used under XPath 1.1 rules (strings read with the XPath number syntax).</summary>
    public class NumericComparer11 : NumericComparer
    {
        private static readonly NumericComparer11 THE_INSTANCE = new NumericComparer11();

        private NumericComparer11()
        {
        }

        public static new NumericComparer11 getInstance()
        {
            return THE_INSTANCE;
        }
    }
}
