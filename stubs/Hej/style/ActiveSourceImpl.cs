// Plain stand-in for the core engine's ActiveSourceImpl: src/ names it only in a using alias, so it has no members.
namespace Saxon.Hej.style
{
    /// <summary>Named by src/ only in a using alias; nothing of it is used.</summary>
    public class ActiveSourceImpl
    {
    }
}
