// Plain stand-in for the core engine's RegexMatchHandler: src/ only passes it on (no members are called).
namespace Saxon.Hej.regex
{
    /// <summary>Receives the characters and group boundaries of a matching substring.</summary>
    public interface RegexMatchHandler
    {
    }
}
