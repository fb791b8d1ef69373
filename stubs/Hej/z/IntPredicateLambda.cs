// Plain stand-in for the core engine's IntPredicateLambda: an IntPredicateProxy wrapping a delegate.
using Saxon.Ejava.util.function;

namespace Saxon.Hej.z
{
    public class IntPredicateLambda : IntPredicateProxy
    {
        private readonly IntPredicate lambda;

        private IntPredicateLambda(IntPredicate lambda)
        {
            this.lambda = lambda;
        }

        public static IntPredicateLambda of(IntPredicate lambda)
        {
            return new IntPredicateLambda(lambda);
        }

        public bool test(int value)
        {
            return lambda(value);
        }
    }
}
