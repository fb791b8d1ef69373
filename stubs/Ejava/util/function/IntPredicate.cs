// Plain stand-in for the runtime's java.util.function.IntPredicate: only the members that src/ calls.
namespace Saxon.Ejava.util.function
{
    /// <summary>
    /// A test on an int value, made from a lambda.
    /// </summary>
    public delegate bool IntPredicate(int value);
}
