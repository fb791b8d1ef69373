// Plain stand-in for the core engine's NodeTest: only the members that src/ uses.
using System;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Ejava.util;
using Saxon.Hej.z;
using Type = Saxon.Hej.type.Type;
using Saxon.Hej.tree.tiny;

namespace Saxon.Hej.pattern
{
    /// <summary>
    /// A node test: an item type that matches nodes by kind, name and type annotation. Subclasses say
    /// which kinds of node they can match (getUType) and which nodes they match.
    /// </summary>
    public abstract class NodeTest : ItemType, NodePredicate
    {
        /// <summary>The kinds of node this test can match.</summary>
        public abstract UType getUType();

        /// <summary>The UType of the nodes of one kind.</summary>
        protected static UType uTypeOfKind(int kind)
        {
            if (kind == Type.DOCUMENT) return UType.DOCUMENT;
            if (kind == Type.ELEMENT) return UType.ELEMENT;
            if (kind == Type.ATTRIBUTE) return UType.ATTRIBUTE;
            if (kind == Type.TEXT) return UType.TEXT;
            if (kind == Type.COMMENT) return UType.COMMENT;
            if (kind == Type.PROCESSING_INSTRUCTION) return UType.PI;
            if (kind == Type.NAMESPACE) return UType.NAMESPACE;
            if (kind == Type.NODE) return UType.ANY_NODE;
            throw new NotSupportedException("UType of node kind " + kind + ": needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Whether a node with this kind, name and type annotation matches.</summary>
        public abstract bool matches(int nodeKind, NodeName name, SchemaType annotation);

        /// <summary>Whether the node matches.</summary>
        public virtual bool test(NodeInfo node)
        {
            return matches(node.getNodeKind(), NameOfNode.makeName(node), node.getSchemaType());
        }

        /// <summary>A predicate over node numbers of a tree that tells which nodes match.</summary>
        public virtual IntPredicateProxy getMatcher(NodeVectorTree tree)
        {
            throw new NotSupportedException("node-number matching on a tree: needs the full engine, which this stand-in does not contain");
        }

        public bool isAtomicType()
        {
            return false;
        }

        public bool isPlainType()
        {
            return false;
        }

        public bool matches(Item item, TypeHierarchy th)
        {
            return item is NodeInfo node && test(node);
        }

        public ItemType getPrimitiveItemType()
        {
            return this;
        }

        public virtual int getPrimitiveType()
        {
            return Type.NODE;
        }

        /// <summary>Any atomic type for nodes whose content may have any type; for other content
        /// types this needs the full engine.</summary>
        public PlainType getAtomizedItemType()
        {
            if (getContentType() == AnyType.getInstance())
            {
                return BuiltInAtomicType.ANY_ATOMIC;
            }
            throw new NotSupportedException("atomized type of a node test: needs the full engine, which this stand-in does not contain");
        }

        public virtual double getDefaultPriority()
        {
            return 0.5;
        }

        /// <summary>A short code for the kind of item matched: "N" followed by a letter for the node kind.</summary>
        public virtual string getBasicAlphaCode()
        {
            return "N";
        }

        public virtual string toExportString()
        {
            return ToString();
        }

        /// <summary>The fingerprints of the names a matching node may have, or empty when any name may match.</summary>
        public virtual Optional<IntSet> getRequiredNodeNames()
        {
            return Optional<IntSet>.empty();
        }

        /// <summary>The type that the content of a matching node must have.</summary>
        public virtual SchemaType getContentType()
        {
            return AnyType.getInstance();
        }

        public virtual bool isNillable()
        {
            return true;
        }

        /// <summary>Why an item does not match, when a reason can be given.</summary>
        public virtual Optional<string> explainMismatch(Item item, TypeHierarchy th)
        {
            if (!(item is NodeInfo))
            {
                return Optional<string>.of("The supplied value is not a node");
            }
            return Optional<string>.empty();
        }
    }
}
