// Plain stand-in for the core engine's GenericTreeInfo: TreeInfo for a tree model that holds its root node.
using System.Threading;

namespace Saxon.Hej.om
{
    /// <summary>A TreeInfo that just holds the configuration, root node and system ID of a tree.</summary>
    public class GenericTreeInfo : TreeInfo
    {
        private static long nextDocumentNumber;

        private readonly Configuration config;
        private NodeInfo root;
        private string systemId;
        private readonly long documentNumber;

        public GenericTreeInfo(Configuration config)
        {
            this.config = config;
            documentNumber = Interlocked.Increment(ref nextDocumentNumber);
        }

        public virtual void setRootNode(NodeInfo root)
        {
            this.root = root;
        }

        public virtual NodeInfo getRootNode()
        {
            return root;
        }

        public virtual Configuration getConfiguration()
        {
            return config;
        }

        public virtual void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }

        public virtual string getSystemId()
        {
            return systemId;
        }

        public virtual long getDocumentNumber()
        {
            return documentNumber;
        }

        /// <summary>This tree keeps no ID index, so no element is found by ID.</summary>
        public virtual NodeInfo selectID(string id, bool getParent)
        {
            return null;
        }
    }
}
