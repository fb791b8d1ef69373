// Plain stand-in for the core engine's linked-tree NodeFactory interface: only the members that src/ implements.
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.tree.linked
{
    /// <summary>
    /// Makes the element and text nodes of a linked tree, so that a user of the tree builder can
    /// supply its own node classes.
    /// </summary>
    public interface NodeFactory
    {
        ElementImpl makeElementNode(NodeInfo parent, NodeName elemName, SchemaType elemType, bool isNilled,
                                    AttributeMap attlist, NamespaceMap namespaces, PipelineConfiguration pipe,
                                    Location locationId, int sequenceNumber);

        TextImpl makeTextNode(NodeInfo parent, UnicodeString content);
    }
}
