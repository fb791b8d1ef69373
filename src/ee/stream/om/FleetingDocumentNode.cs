using System.Threading;
using Saxon.Eej.ee.stream.watch;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.om
{
    /// <summary>
    /// The document node of a streamed document. It is the root of the fleeting nodes made while the
    /// document streams past, and holds what they share: the configuration, the system id, the
    /// accumulators in use, and the counter that numbers the nodes in document order.
    /// </summary>
    public class FleetingDocumentNode : FleetingParentNode, TreeInfo
    {
        private static long nextDocumentNumber = 0;

        private readonly Configuration config;
        private readonly MultiAccumulatorWatch multiAccumulatorWatch;
        private readonly long documentNumber;
        private string systemId;
        private int lastNodeNumber = 0;

        public FleetingDocumentNode(Configuration config, string systemId, MultiAccumulatorWatch multiAccumulatorWatch)
        {
            this.config = config;
            this.systemId = systemId;
            this.multiAccumulatorWatch = multiAccumulatorWatch;
            documentNumber = Interlocked.Increment(ref nextDocumentNumber);
            root = this;
            setNodeKind(Type.DOCUMENT);
            setTypeAnnotation(Untyped.getInstance());
        }

        /// <summary>Gives the next node number; node numbers follow document order.</summary>
        public int allocateNodeNumber()
        {
            return ++lastNodeNumber;
        }

        /// <summary>The accumulators in use for this document, or null if there are none.</summary>
        public MultiAccumulatorWatch getMultiAccumulatorWatch()
        {
            return multiAccumulatorWatch;
        }

        public NodeInfo getRootNode()
        {
            return this;
        }

        public override Configuration getConfiguration()
        {
            return config;
        }

        public override NamePool getNamePool()
        {
            return config.getNamePool();
        }

        public long getDocumentNumber()
        {
            return documentNumber;
        }

        public override string getSystemId()
        {
            return systemId;
        }

        public override void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }

        public override string getBaseURI()
        {
            return systemId;
        }

        /// <summary>ID values cannot be looked up in a document that is being streamed.</summary>
        public NodeInfo selectID(string id, bool getParent)
        {
            throw new UnsupportedOperationException("The id() function cannot be used on a streamed document");
        }

        /// <summary>Replays only the start of the document; the caller sends the content and the end.</summary>
        public override void notify(Receiver @out)
        {
            @out.startDocument(ReceiverOption.NONE);
        }
    }
}
