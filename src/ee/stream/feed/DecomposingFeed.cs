using System.Collections.Generic;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Eej.ee.stream.feed
{


    /// <summary>
    /// This class represents a feed that passes selected parent nodes and items straight to the next outputter:
    /// each selected document or element node is written as a start event when it begins and a matching end
    /// event when it finishes, and each item is appended as it arrives.
    /// </summary>
    /// <seealso cref="ItemFeed"/>
    public class DecomposingFeed : ItemFeed
    {
        /// <summary>
        /// Records, for each open selected node, whether it was a document (true) or an element.
        /// The matching end event can then be chosen, because endSelectedParentNode is not given
        /// the node.
        /// </summary>
        private readonly Stack<bool> nodeKindStack = new Stack<bool>();

        public DecomposingFeed(Outputter receiver, XPathContext context) : base(receiver, context, true)
        {
        }

        /// <summary>
        /// Opening and closing are no-ops, because the downstream outputter's lifecycle is managed
        /// elsewhere.
        /// </summary>
        public override void open(Terminator terminator)
        {
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            bool nodeKind = node is FleetingDocumentNode;
            nodeKindStack.Push(nodeKind);
            if (nodeKind)
            {
                getNextOutputter().startDocument(0);
            }
            else
            {
                FleetingElementNode element = (FleetingElementNode)node;
                getNextOutputter().startElement(NameOfNode.makeName(element), node.getSchemaType(), locationId, 0);
            }

            // Null tells the caller that no separate gatherer is used; the node's content arrives
            // through append.
            return null;
        }

        public override void append(Item item)
        {
            getNextOutputter().append(item);
        }

        public override void endSelectedParentNode(Location locationId)
        {
            if (nodeKindStack.Pop())
            {
                getNextOutputter().endDocument();
            }
            else
            {
                getNextOutputter().endElement();
            }

        }

        public override void close()
        {
        }

    }
}
