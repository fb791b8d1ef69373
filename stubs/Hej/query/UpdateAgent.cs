// Plain stand-in for the core engine's UpdateAgent callback: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.query
{
    /// <summary>Called for each document changed by an updating query (for instance to save it).</summary>
    public delegate void UpdateAgent(NodeInfo node, Controller controller);
}
