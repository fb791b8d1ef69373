// Plain stand-in for the core engine's sapling (lightweight tree construction) namespace. src/ imports
// this namespace but names none of its members, so the class is empty: it only makes the namespace exist.
namespace Saxon.Hej.sapling
{
    /// <summary>Factory for lightweight tree-construction objects; nothing of it is used by src/.</summary>
    public static class Saplings
    {
    }
}
