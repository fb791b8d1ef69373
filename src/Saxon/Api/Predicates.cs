using System;

namespace Saxon.Api
{
    /// <summary>Ready-made tests on nodes, for selecting nodes (for example among the children of a node).</summary>
    public static class Predicates
    {
        /// <summary>A test satisfied when every one of the given tests is.</summary>
        public static Predicate<XdmNode> AllOf(params Predicate<XdmNode>[] tests)
        {
            return node =>
            {
                foreach (var test in tests)
                {
                    if (!test(node))
                    {
                        return false;
                    }
                }
                return true;
            };
        }

        /// <summary>A test satisfied by processing instructions.</summary>
        public static Predicate<XdmNode> IsProcessingInstruction()
        {
            return node => node.NodeKind == XdmNodeKind.ProcessingInstruction;
        }

        /// <summary>A test satisfied by nodes with this namespace URI and local name.</summary>
        public static Predicate<XdmNode> HasName(string uri, string localName)
        {
            return node =>
            {
                QName name = node.NodeName;
                return name != null && name.Uri == (uri ?? "") && name.LocalName == localName;
            };
        }
    }
}
