// Plain stand-in for the core engine's NodeKindTest: only the members that src/ uses.
using System;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Hej.pattern
{
    /// <summary>A node test that matches every node of one kind.</summary>
    public class NodeKindTest : NodeTest
    {
        public static readonly NodeKindTest DOCUMENT = new NodeKindTest(Type.DOCUMENT);
        public static readonly NodeKindTest ELEMENT = new NodeKindTest(Type.ELEMENT);
        public static readonly NodeKindTest ATTRIBUTE = new NodeKindTest(Type.ATTRIBUTE);
        public static readonly NodeKindTest TEXT = new NodeKindTest(Type.TEXT);
        public static readonly NodeKindTest COMMENT = new NodeKindTest(Type.COMMENT);
        public static readonly NodeKindTest PROCESSING_INSTRUCTION = new NodeKindTest(Type.PROCESSING_INSTRUCTION);
        public static readonly NodeKindTest NAMESPACE = new NodeKindTest(Type.NAMESPACE);

        private readonly int kind;

        private NodeKindTest(int nodeKind)
        {
            kind = nodeKind;
        }

        /// <summary>The test for a node kind (one of the Type node-kind codes).</summary>
        public static NodeTest makeNodeKindTest(int kind)
        {
            if (kind == Type.DOCUMENT) return DOCUMENT;
            if (kind == Type.ELEMENT) return ELEMENT;
            if (kind == Type.ATTRIBUTE) return ATTRIBUTE;
            if (kind == Type.TEXT) return TEXT;
            if (kind == Type.COMMENT) return COMMENT;
            if (kind == Type.PROCESSING_INSTRUCTION) return PROCESSING_INSTRUCTION;
            if (kind == Type.NAMESPACE) return NAMESPACE;
            if (kind == Type.NODE) return AnyNodeTest.getInstance();
            throw new ArgumentException("Unknown node kind " + kind);
        }

        /// <summary>The XPath name of a node kind, as used in kind tests.</summary>
        public static string describe(int kind)
        {
            if (kind == Type.DOCUMENT) return "document-node";
            if (kind == Type.ELEMENT) return "element";
            if (kind == Type.ATTRIBUTE) return "attribute";
            if (kind == Type.TEXT) return "text";
            if (kind == Type.COMMENT) return "comment";
            if (kind == Type.PROCESSING_INSTRUCTION) return "processing-instruction";
            if (kind == Type.NAMESPACE) return "namespace-node";
            return "node";
        }

        public override UType getUType()
        {
            return uTypeOfKind(kind);
        }

        public override bool matches(int nodeKind, NodeName name, SchemaType annotation)
        {
            return nodeKind == kind;
        }

        public override bool test(NodeInfo node)
        {
            return node.getNodeKind() == kind;
        }

        /// <summary>
        /// Saxon's NodeKindTest also overrides getContentType by kind (for example a simple type
        /// for attributes and string for comments). This stub does not, so every kind reports
        /// AnyType, and getAtomizedItemType gives any atomic type for each kind.
        /// </summary>
        public override int getPrimitiveType()
        {
            return kind;
        }

        public override double getDefaultPriority()
        {
            return -0.5;
        }

        public override string ToString()
        {
            return describe(kind) + "()";
        }
    }
}
