// Plain stand-in for the core engine's Orphan node: only the members that src/ calls.
using System;
using Type = Saxon.Hej.type.Type;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;

namespace Saxon.Hej.tree.util
{
    /// <summary>
    /// A node with no parent and no children (an attribute, text, comment, processing instruction
    /// or namespace node), made by setting its kind, name and string value.
    /// </summary>
    public class Orphan : NodeImpl
    {
        private int kind;
        private NodeName nodeName;
        private UnicodeString stringValue = StringView.of("");
        private SchemaType typeAnnotation;
        private string systemId;

        public Orphan(Configuration config)
        {
            this.config = config;
        }

        public virtual void setNodeKind(int kind) { this.kind = kind; }
        public virtual void setNodeName(NodeName nodeName) { this.nodeName = nodeName; }
        public virtual void setStringValue(UnicodeString stringValue) { this.stringValue = stringValue; }
        public virtual void setTypeAnnotation(SchemaType typeAnnotation) { this.typeAnnotation = typeAnnotation; }

        public override int getNodeKind() { return kind; }
        public override NodeName getNodeName() { return nodeName; }
        public override UnicodeString getUnicodeStringValue() { return stringValue; }

        public override SchemaType getSchemaType()
        {
            if (typeAnnotation != null)
            {
                return typeAnnotation;
            }
            return base.getSchemaType();
        }

        public override string getSystemId() { return systemId; }
        public override void setSystemId(string systemId) { this.systemId = systemId; }

        public override void copy(Receiver @out, int copyOptions, Location locationId)
        {
            Navigator.copy(this, @out, copyOptions, locationId);
        }
    }
}
