// Plain stand-in for the core engine's MutableNodeInfo interface: a node of a tree that XQuery Update can change.
using Saxon.Hej.@event;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.om
{
    /// <summary>A node whose tree can be updated in place; only the members that src/ calls.</summary>
    public interface MutableNodeInfo : NodeInfo
    {
        void delete();

        bool isDeleted();

        void rename(NodeName newName, bool inheritNamespaces);

        void removeTypeAnnotation();

        void setTypeAnnotation(SchemaType type);

        void removeAttribute(NodeInfo attribute);

        void addAttribute(NodeName name, SimpleType attType, string value, int properties, bool inheritNamespaces);

        void replace(NodeInfo[] replacement, bool inherit);

        void replaceStringValue(UnicodeString stringValue);

        void insertChildren(NodeInfo[] source, bool atStart, bool inherit);

        void insertSiblings(NodeInfo[] source, bool before, bool inherit);

        Builder newBuilder();
    }
}
