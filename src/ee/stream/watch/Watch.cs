using Saxon.Eej.ee.stream.om;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// A watch is registered with a <see cref="WatchManager"/>, which reads the streamed input and
    /// tells the watch about each node that it selects: a selected document or element node by
    /// startSelectedParentNode (whose returned receiver, if any, is sent the node's whole subtree)
    /// and endSelectedParentNode, any other selected node by processItem. A watch sees only its
    /// anchor node and the descendants of the anchor; it is closed when the anchor node ends.
    /// </summary>
    public interface Watch
    {
        void setPipelineConfiguration(PipelineConfiguration pipe);

        PipelineConfiguration getPipelineConfiguration();

        /// <summary>
        /// The pattern that selects the nodes of interest. Null selects every node.
        /// </summary>
        Pattern getSelection()
        {
            return null;
        }

        /// <summary>
        /// The node at which the watch starts: a pattern such as "." matches it, and the watch is
        /// closed when it ends. Null until set, in which case the watch manager sets it when the
        /// watch is added.
        /// </summary>
        NodeInfo getAnchorNode()
        {
            return null;
        }

        void setAnchorNode(NodeInfo anchor)
        {
        }

        void open(Terminator terminator);

        /// <summary>
        /// A selected document or element node starts. Returns the receiver to which the node's own
        /// start and end events and all events of its subtree are to be sent, or null if none.
        /// </summary>
        Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            return null;
        }

        /// <summary>The selected document or element node whose start was last notified ends.</summary>
        void endSelectedParentNode(Location locationId)
        {
        }

        /// <summary>A selected node other than a document or element node.</summary>
        void processItem(Item item);

        void close();
    }
}
