// Plain stand-in for the core engine's NodePredicate interface: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.pattern
{
    /// <summary>A test applied to a node.</summary>
    public interface NodePredicate
    {
        bool test(NodeInfo node);
    }
}
