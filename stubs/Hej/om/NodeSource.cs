// Plain stand-in for the core engine's NodeSource: an ActiveSource that delivers an existing node.
using Saxon.Hej.@event;
using Saxon.Hej.lib;

namespace Saxon.Hej.om
{
    /// <summary>Wraps a NodeInfo so that it can be supplied wherever a Source is expected.</summary>
    public class NodeSource : ActiveSource
    {
        private readonly NodeInfo node;
        private string systemId;

        public NodeSource(NodeInfo node)
        {
            this.node = node;
            systemId = node.getSystemId();
        }

        public void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }

        public string getSystemId()
        {
            return systemId;
        }

        /// <summary>Sends a copy of the node (with all its namespaces and type annotations) to the receiver.</summary>
        public void deliver(Receiver receiver, ParseOptions options)
        {
            receiver.open();
            node.copy(receiver, CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, node.saveLocation());
            receiver.close();
        }
    }
}
