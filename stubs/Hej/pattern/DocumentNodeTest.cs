// Plain stand-in for the core engine's DocumentNodeTest: only the members that src/ uses.
using System;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Hej.pattern
{
    /// <summary>The test document-node(E): a document node whose only element child matches E.</summary>
    public class DocumentNodeTest : NodeTest
    {
        /// <summary>
        /// No code here assigns this field, so it stays null, unlike Saxon, whose constructor takes
        /// the element test: getElementTest gives null and test throws on reaching an element
        /// child.
        /// </summary>
        private readonly NodeTest elementTest;

        public NodeTest getElementTest()
        {
            return elementTest;
        }

        public override UType getUType()
        {
            return UType.DOCUMENT;
        }

        public override bool matches(int nodeKind, NodeName name, SchemaType annotation)
        {
            throw new NotSupportedException("document-node(E) test without the node: needs the full engine, which this stand-in does not contain");
        }

        public override bool test(NodeInfo node)
        {
            if (node.getNodeKind() != Type.DOCUMENT)
            {
                return false;
            }
            SequenceIterator iter = node.iterateAxis(AxisInfo.CHILD);
            bool found = false;
            Item n;
            while ((n = iter.next()) != null)
            {
                NodeInfo child = (NodeInfo)n;
                int kind = child.getNodeKind();
                if (kind == Type.TEXT)
                {
                    return false;
                }
                if (kind == Type.ELEMENT)
                {
                    if (found || !elementTest.test(child))
                    {
                        return false;
                    }
                    found = true;
                }
            }
            return found;
        }

        public override int getPrimitiveType()
        {
            return Type.DOCUMENT;
        }

        public override string ToString()
        {
            return "document-node(" + elementTest + ")";
        }
    }
}
