// Plain stand-in for the core engine's UnionType: src/ only names it as a base of UserUnionType.
namespace Saxon.Hej.type
{
    /// <summary>A union type (built-in, user-defined or local).</summary>
    public interface UnionType
    {
    }
}
