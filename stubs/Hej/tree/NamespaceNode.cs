// Plain stand-in for the core engine's NamespaceNode: only the members that src/ calls.
using System;
using Type = Saxon.Hej.type.Type;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.util;

namespace Saxon.Hej.tree
{
    /// <summary>A namespace node: one in-scope namespace binding of an element, seen as a node.</summary>
    public class NamespaceNode : NodeImpl
    {
        private readonly NamespaceBinding binding;

        public NamespaceNode(NodeInfo element, NamespaceBinding nsBinding, int position)
        {
            parentNode = element;
            binding = nsBinding;
            siblingIndex = position;
        }

        /// <summary>Iterates over the namespace nodes of an element that satisfy a node test.</summary>
        public static AxisIterator makeIterator(NodeInfo element, NodePredicate test)
        {
            List<NodeInfo> nodes = new List<NodeInfo>();
            int i = 0;
            nodes.Add(new NamespaceNode(element, NamespaceBinding.XML, i++));
            NamespaceMap map = element.getAllNamespaces();
            if (map != null)
            {
                foreach (NamespaceBinding nb in map)
                {
                    if (nb.getPrefix() != "xml")
                    {
                        nodes.Add(new NamespaceNode(element, nb, i++));
                    }
                }
            }
            return new Navigator.AxisFilter(new NodeImpl.NodeListIterator(nodes), test);
        }

        public override int getNodeKind() { return Type.NAMESPACE; }
        public override string getLocalPart() { return binding.getPrefix(); }
        public override string getDisplayName() { return binding.getPrefix(); }
        public override string getURI() { return ""; }
        public override string getPrefix() { return ""; }
        public override int getFingerprint() { return -1; }
        public override bool hasFingerprint() { return false; }
        public override NodeName getNodeName() { return new NoNamespaceName(binding.getPrefix()); }
        public override UnicodeString getUnicodeStringValue() { return StringView.of(binding.getURI()); }
        public override string getStringValue() { return binding.getURI(); }

        /// <summary>Two such nodes are the same node if they belong to the same element at the same position.</summary>
        public override bool Equals(object other)
        {
            return other is NamespaceNode o && ReferenceEquals(o.parentNode, parentNode) && o.siblingIndex == siblingIndex;
        }

        public override int GetHashCode()
        {
            return (parentNode == null ? 0 : parentNode.GetHashCode()) * 31 + siblingIndex;
        }

        public override void copy(Receiver @out, int copyOptions, Location locationId)
        {
            throw new InvalidOperationException("A namespace node cannot be copied to a receiver on its own");
        }
    }
}
