// Plain stand-in for the core engine's IntPredicateProxy interface: a test on int values that can be passed around as an object.
namespace Saxon.Hej.z
{
    public interface IntPredicateProxy
    {
        bool test(int value);
    }
}
