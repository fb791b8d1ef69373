// Plain stand-in for the core engine's base of functions that take an optional collation argument: only the members that src/ uses.
using Saxon.Hej.expr;
using Saxon.Hej.trans;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;

namespace Saxon.Hej.functions
{
    /// <summary>A function with an optional collation argument: it keeps the collator chosen at compile time.</summary>
    public abstract class CollatingFunctionFree : SystemFunction
    {
        private StringCollator stringCollator;

        public StringCollator getStringCollator()
        {
            return stringCollator;
        }

        /// <summary>A copy of this function bound to the named collation.</summary>
        public SystemFunction bindCollation(string collationName)
        {
            StringCollator collator = getRetainedStaticContext().getConfiguration().getCollation(collationName);
            if (collator == null)
            {
                throw new XPathException("Unknown collation " + collationName, "FOCH0002");
            }
            CollatingFunctionFree f = (CollatingFunctionFree)MemberwiseClone();
            f.stringCollator = collator;
            return f;
        }

        /// <summary>A comparer for atomic values under this function's collation.</summary>
        public virtual GenericAtomicComparer getAtomicComparer(XPathContext context)
        {
            return new GenericAtomicComparer(stringCollator, context);
        }
    }
}
