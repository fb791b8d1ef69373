// Plain stand-in for the core engine's linked-tree attribute node (delivered on the attribute axis).
using System;
using Type = Saxon.Hej.type.Type;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.tree.linked
{
    /// <summary>An attribute of a linked-tree element, seen as a node.</summary>
    public class AttributeImpl : NodeImpl
    {
        private readonly AttributeInfo info;

        public AttributeImpl(NodeInfo element, AttributeInfo info, int index)
        {
            parentNode = element;
            siblingIndex = index;
            this.info = info;
        }

        public override int getNodeKind() { return Type.ATTRIBUTE; }
        public override NodeName getNodeName() { return info.getNodeName(); }
        public override SchemaType getSchemaType() { return info.getType() ?? BuiltInAtomicType.UNTYPED_ATOMIC; }
        public override UnicodeString getUnicodeStringValue() { return StringView.of(info.getValue()); }
        public override string getStringValue() { return info.getValue(); }

        /// <summary>Two such nodes are the same node if they belong to the same element at the same position.</summary>
        public override bool Equals(object other)
        {
            return other is AttributeImpl o && ReferenceEquals(o.parentNode, parentNode) && o.siblingIndex == siblingIndex;
        }

        public override int GetHashCode()
        {
            return (parentNode == null ? 0 : parentNode.GetHashCode()) * 31 + siblingIndex;
        }

        public override void copy(Receiver @out, int copyOptions, Location locationId)
        {
            throw new InvalidOperationException("An attribute node cannot be copied to a receiver on its own");
        }
    }
}
