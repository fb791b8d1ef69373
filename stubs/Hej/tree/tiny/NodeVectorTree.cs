// Plain stand-in for the core engine's NodeVectorTree interface: only the members that src/ calls.
namespace Saxon.Hej.tree.tiny
{
    /// <summary>A tree whose nodes are held in arrays indexed by node number.</summary>
    public interface NodeVectorTree
    {
        /// <summary>True if the nodes carry schema type annotations.</summary>
        bool isTyped();

        /// <summary>The node kind of each node (low four bits), by node number.</summary>
        byte[] getNodeKindArray();

        /// <summary>The name code of each node, by node number.</summary>
        int[] getNameCodeArray();
    }
}
