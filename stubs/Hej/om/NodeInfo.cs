// Plain stand-in for the core engine's NodeInfo interface: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.pattern;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;

namespace Saxon.Hej.om
{
    /// <summary>A node in a tree: the interface every tree model implements.</summary>
    public interface NodeInfo : Item, s9api.Location, Saxon.Ejavax.xml.transform.SourceLocator
    {
        // Declared again because both Location and SourceLocator declare them.
        new string getSystemId();

        new string getPublicId();

        new int getLineNumber();

        new int getColumnNumber();

        TreeInfo getTreeInfo();

        int getNodeKind();

        string getBaseURI();

        int compareOrder(NodeInfo other);

        bool hasFingerprint();

        int getFingerprint();

        /// <summary>The name of the node, or null for kinds of node that have no name.</summary>
        NodeName getNodeName() => getLocalPart().Length == 0 ? null : new FingerprintedQName(getPrefix(), getURI(), getLocalPart());

        string getLocalPart();

        string getURI();

        string getDisplayName();

        string getPrefix();

        Configuration getConfiguration() => getTreeInfo().getConfiguration();

        SchemaType getSchemaType();

        NodeInfo getParent();

        AxisIterator iterateAxis(int axisNumber) => iterateAxis(axisNumber, AnyNodeTest.getInstance());

        AxisIterator iterateAxis(int axisNumber, NodePredicate nodeTest);

        string getAttributeValue(string uri, string local);

        NodeInfo getRoot();

        bool hasChildNodes();

        void copy(Receiver @out, int copyOptions, s9api.Location locationId);

        void generateId(StringBuilder buffer);

        NamespaceMap getAllNamespaces();

        bool isSameNodeInfo(NodeInfo other) => Equals(other);

        IEnumerable<NodeInfo> children()
        {
            AxisIterator iter = iterateAxis(AxisInfo.CHILD);
            NodeInfo n;
            while ((n = iter.next()) != null)
            {
                yield return n;
            }
        }

        IEnumerable<NodeInfo> children(NodePredicate filter)
        {
            AxisIterator iter = iterateAxis(AxisInfo.CHILD, filter);
            NodeInfo n;
            while ((n = iter.next()) != null)
            {
                yield return n;
            }
        }

        AttributeMap attributes();

        ActiveSource asActiveSource();

        Genre Item.getGenre() => Genre.NODE;

        /// <summary>The effective boolean value of a node is always true.</summary>
        bool GroundedValue.effectiveBooleanValue() => true;

        string GroundedValue.getStringValue() => getUnicodeStringValue().ToString();

        bool isId() => false;

        bool isIdref() => false;

        bool isNilled() => false;
    }
}
