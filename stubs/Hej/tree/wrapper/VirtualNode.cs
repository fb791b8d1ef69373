// Plain stand-in for the core engine's tree.wrapper namespace. src/ imports this namespace but names none of
// its types, so only this one, with no members of its own, is here: it makes the namespace exist.
using Saxon.Hej.om;

namespace Saxon.Hej.tree.wrapper
{
    /// <summary>A node that wraps another node; nothing of it is used by src/.</summary>
    public interface VirtualNode : NodeInfo
    {
    }
}
