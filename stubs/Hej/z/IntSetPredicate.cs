// Plain stand-in for the core engine's IntSetPredicate: an IntPredicateProxy that tests membership of an IntSet.
namespace Saxon.Hej.z
{
    public class IntSetPredicate : IntPredicateProxy
    {
        /// <summary>A predicate that no value satisfies.</summary>
        public static readonly IntSetPredicate ALWAYS_FALSE = new IntSetPredicate(IntEmptySet.getInstance());

        private readonly IntSet set;

        public IntSetPredicate(IntSet set)
        {
            this.set = set;
        }

        public bool test(int value)
        {
            return set.contains(value);
        }

    }
}
