// Plain stand-in for the core engine's LinkedTreeBuilder: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.tree.linked
{
    /// <summary>
    /// Builds a linked tree from receiver events. Element and text nodes are made by the node
    /// factory if one is set; adjacent text is merged into one text node.
    /// </summary>
    public class LinkedTreeBuilder : Builder
    {
        private NodeFactory nodeFactory;
        private readonly Stack<NodeImpl> stack = new Stack<NodeImpl>();
        private NodeImpl currentNode;
        private int sequence = 0;
        private System.Text.StringBuilder pendingText;
        private Location pendingTextLocation;

        public LinkedTreeBuilder(PipelineConfiguration pipe) : base(pipe) { }

        public virtual void setNodeFactory(NodeFactory factory) { nodeFactory = factory; }

        public override void open()
        {
            started = true;
            stack.Clear();
            currentNode = null;
            sequence = 0;
            pendingText = null;
        }

        public override void startDocument(int properties)
        {
            DocumentImpl doc = new DocumentImpl();
            doc.setConfiguration(getConfiguration());
            doc.setSystemId(getSystemId());
            doc.setBaseURI(baseURI ?? getSystemId());
            doc.setSequenceNumber(sequence++);
            currentRoot = doc;
            currentNode = doc;
            stack.Push(doc);
        }

        public override void endDocument()
        {
            flushText();
            if (stack.Count > 0)
            {
                stack.Pop();
            }
            currentNode = stack.Count > 0 ? stack.Peek() : null;
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            flushText();
            NodeImpl parent = currentNode;
            bool nilled = ReceiverOption.contains(properties, ReceiverOption.NILLED_ELEMENT);
            ElementImpl elem;
            int seq = sequence++;
            if (nodeFactory != null)
            {
                elem = nodeFactory.makeElementNode(parent, elemName, type, nilled, attributes, namespaces,
                                                   getPipelineConfiguration(), location, seq);
            }
            else
            {
                elem = new ElementImpl();
                elem.setNamespaceMap(namespaces);
                elem.initialise(elemName, type, attributes, parent, seq);
                string sysId = location == null ? null : location.getSystemId();
                elem.setLocation(sysId ?? getSystemId(),
                                 lineNumbering && location != null ? location.getLineNumber() : -1,
                                 lineNumbering && location != null ? location.getColumnNumber() : -1);
            }
            if (elem.getSystemId() == null)
            {
                elem.setSystemId(getSystemId());
            }
            if (parent == null)
            {
                elem.setConfiguration(getConfiguration());
                currentRoot = elem;
            }
            else
            {
                parent.addChild(elem);
            }
            stack.Push(elem);
            currentNode = elem;
        }

        public override void endElement()
        {
            flushText();
            stack.Pop();
            currentNode = stack.Count > 0 ? stack.Peek() : null;
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (currentNode == null || chars == null)
            {
                return;
            }
            string s = chars.ToString();
            if (s.Length == 0)
            {
                return;
            }
            if (pendingText == null)
            {
                pendingText = new System.Text.StringBuilder();
                pendingTextLocation = locationId;
            }
            pendingText.Append(s);
        }

        private void flushText()
        {
            if (pendingText == null || currentNode == null)
            {
                pendingText = null;
                return;
            }
            UnicodeString content = StringView.of(pendingText.ToString());
            pendingText = null;
            TextImpl text = nodeFactory != null ? nodeFactory.makeTextNode(currentNode, content) : new TextImpl(content);
            if (text != null)
            {
                text.setSequenceNumber(sequence++);
                currentNode.addChild(text);
            }
        }

        public override void processingInstruction(string name, UnicodeString data, Location locationId, int properties)
        {
            flushText();
            // This stub drops the locationId of a processing instruction, unlike the engine's
            // builder, which records its system id and line number on the new node.
            CommentImpl pi = new CommentImpl(name, data);
            pi.setSequenceNumber(sequence++);
            addLeaf(pi);
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            flushText();
            CommentImpl c = new CommentImpl(chars);
            c.setSequenceNumber(sequence++);
            addLeaf(c);
        }

        private void addLeaf(NodeImpl leaf)
        {
            if (currentNode != null)
            {
                currentNode.addChild(leaf);
            }
        }

        public override void close()
        {
            flushText();
            started = false;
        }

        public override void reset()
        {
            base.reset();
            stack.Clear();
            currentNode = null;
            pendingText = null;
            sequence = 0;
        }
    }
}
