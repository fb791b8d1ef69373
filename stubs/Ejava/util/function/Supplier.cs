// Plain stand-in for the runtime's java.util.function.Supplier: only the members that src/ calls.
namespace Saxon.Ejava.util.function
{
    /// <summary>
    /// Gives a value each time it is called, made from a lambda.
    /// </summary>
    public delegate T Supplier<T>();
}
