using System;
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Api
{
    /// <summary>A node of the XDM data model, wrapping the engine's node.</summary>
    public class XdmNode : XdmValue
    {
        public XdmNode(NodeInfo node) : base(node)
        {
        }

        private NodeInfo Node => (NodeInfo)value;

        /// <summary>The kind of the node.</summary>
        public XdmNodeKind NodeKind
        {
            get
            {
                int kind = Node.getNodeKind();
                if (kind == Type.DOCUMENT) return XdmNodeKind.Document;
                if (kind == Type.ELEMENT) return XdmNodeKind.Element;
                if (kind == Type.ATTRIBUTE) return XdmNodeKind.Attribute;
                if (kind == Type.TEXT) return XdmNodeKind.Text;
                if (kind == Type.COMMENT) return XdmNodeKind.Comment;
                if (kind == Type.PROCESSING_INSTRUCTION) return XdmNodeKind.ProcessingInstruction;
                if (kind == Type.NAMESPACE) return XdmNodeKind.Namespace;
                throw new InvalidOperationException("Unknown node kind " + kind);
            }
        }

        /// <summary>The name of the node, or null for a node that has none (document, text, comment).</summary>
        public QName NodeName
        {
            get
            {
                string local = Node.getLocalPart();
                if (string.IsNullOrEmpty(local))
                {
                    return null;
                }
                return new QName(Node.getPrefix(), Node.getURI(), local);
            }
        }

        /// <summary>The engine's node.</summary>
        public NodeInfo Implementation => Node;

        /// <summary>The base URI of the node, or null if it has none.</summary>
        public Uri BaseUri
        {
            get
            {
                string b = Node.getBaseURI();
                return string.IsNullOrEmpty(b) ? null : new Uri(b);
            }
        }

        /// <summary>The value of the attribute with this name, or null if the node has no such attribute.</summary>
        public string GetAttributeValue(QName name)
        {
            return Node.getAttributeValue(name.Uri, name.LocalName);
        }

        /// <summary>The string value of the node.</summary>
        public string StringValue => Node.getStringValue();

        /// <summary>The children of the node, in document order.</summary>
        public IEnumerable<XdmNode> Children()
        {
            AxisIterator iter = Node.iterateAxis(AxisInfo.CHILD);
            NodeInfo child;
            while ((child = iter.next()) != null)
            {
                yield return new XdmNode(child);
            }
        }

        /// <summary>The children of the node that satisfy the test, in document order.</summary>
        public IEnumerable<XdmNode> Children(Predicate<XdmNode> filter)
        {
            foreach (XdmNode child in Children())
            {
                if (filter(child))
                {
                    yield return child;
                }
            }
        }

        /// <summary>The nodes on the given axis from this node, in document order.</summary>
        public IEnumerator<XdmNode> EnumerateAxis(XdmAxis axis)
        {
            int axisNumber;
            switch (axis)
            {
                case XdmAxis.Descendant:
                    axisNumber = AxisInfo.DESCENDANT;
                    break;
                default:
                    throw new ArgumentException("Unknown axis " + axis);
            }
            AxisIterator iter = Node.iterateAxis(axisNumber);
            NodeInfo node;
            while ((node = iter.next()) != null)
            {
                yield return new XdmNode(node);
            }
        }

        public override string ToString()
        {
            return Node.getDisplayName();
        }
    }
}
