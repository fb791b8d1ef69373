// Plain stand-in for the core engine's push-API Document: only the members that src/ calls.
namespace Saxon.Hej.esc
{
    /// <summary>A document under construction.</summary>
    public interface Document : Container
    {
    }
}
