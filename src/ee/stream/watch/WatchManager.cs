using System.Collections.Generic;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// The receiver at the head of a streamed evaluation. It turns the parse events of the streamed
    /// document into fleeting nodes and hands each node to the registered watches that select it: a
    /// document or element node through startSelectedParentNode / endSelectedParentNode (the receiver
    /// returned by the watch then gets the node's own start and end and its whole subtree), any other
    /// node through
    /// processItem. A watch sees its anchor node and the anchor's descendants only, and is closed when
    /// its anchor node ends. A watch whose terminator has been called is dropped; when no watch is
    /// left after that, parsing is stopped (if early exit is allowed).
    /// </summary>
    public class WatchManager : SequenceReceiver
    {
        /// <summary>The registered watches, in the order in which they are told about each node.</summary>
        protected IList<Watch> watchList = new List<Watch>();

        private readonly Dictionary<Watch, Terminator> terminators =
            new Dictionary<Watch, Terminator>(ReferenceEqualityComparer.Instance);

        /// <summary>The open document and element nodes, innermost on top.</summary>
        private readonly Stack<FleetingNode> nodeStack = new Stack<FleetingNode>();

        /// <summary>For each open node, the watches that selected it; parallel to nodeStack.</summary>
        private readonly Stack<List<Selection>> selectionStack = new Stack<List<Selection>>();

        /// <summary>The receivers currently being sent the subtrees of selected nodes.</summary>
        private readonly List<Selection> gathering = new List<Selection>();

        private XPathContext context;
        private Outputter outputter;
        private MultiAccumulatorWatch multiAccumulatorWatch;

        /// <summary>
        /// Text not yet made into a text node: the parser may deliver one text node in several
        /// pieces, so the node is made when the next other event arrives.
        /// </summary>
        private readonly System.Text.StringBuilder pendingText = new System.Text.StringBuilder();

        /// <summary>Root shared by nodes of a stream that has no document node.</summary>
        private FleetingDocumentNode detachedRoot;

        private sealed class Selection
        {
            internal Watch watch;
            internal Receiver receiver;
            internal bool live = true;
        }

        public WatchManager(PipelineConfiguration pipe) : base(pipe)
        {
            setPipelineConfiguration(pipe);
        }

        public void setXPathContext(XPathContext context)
        {
            this.context = context;
        }

        public XPathContext getXPathContext()
        {
            return context;
        }

        /// <summary>Sets the destination of the results of the streamed evaluation.</summary>
        public void setOutputter(Outputter outputter)
        {
            this.outputter = outputter;
        }

        public Outputter getOutputter()
        {
            return outputter;
        }

        /// <summary>
        /// Whether a feed that needs no more input may end the reading of the input (by calling its
        /// terminator, which stops parsing when no other watch is left).
        /// </summary>
        public virtual bool allowsEarlyExit()
        {
            return true;
        }

        /// <summary>The number of document and element nodes currently open.</summary>
        public int getDepth()
        {
            return nodeStack.Count;
        }

        /// <summary>
        /// Registers the accumulators in use: their watch is told about each node before any other
        /// watch, so that accumulator values are up to date when the other watches ask for them.
        /// </summary>
        public void watchAccumulators(MultiAccumulatorWatch watch)
        {
            multiAccumulatorWatch = watch;
            watch.setNodeStack(nodeStack);
            if (watch.getPipelineConfiguration() == null)
            {
                watch.setPipelineConfiguration(getPipelineConfiguration());
            }
            watchList.Insert(0, watch);
            openWatch(watch);
        }

        public MultiAccumulatorWatch getMultiAccumulatorWatch()
        {
            return multiAccumulatorWatch;
        }

        /// <summary>
        /// Registers a watch. Its anchor, if not already set, is the node currently open (or the
        /// first node of the stream when none is open yet). A watch added while a node is being
        /// started is also told about that node. With <paramref name="open"/> true the watch is
        /// opened here; otherwise the caller has opened it already.
        /// </summary>
        public void addWatch(Watch watch, bool open)
        {
            if (watch.getAnchorNode() == null && nodeStack.Count > 0)
            {
                watch.setAnchorNode(nodeStack.Peek());
            }
            if (watch.getPipelineConfiguration() == null)
            {
                watch.setPipelineConfiguration(getPipelineConfiguration());
            }
            watchList.Add(watch);
            if (open)
            {
                openWatch(watch);
            }
        }

        /// <summary>Removes a watch without closing it; it is told about no more nodes.</summary>
        public void removeWatch(Watch watch)
        {
            int i = indexOf(watch);
            if (i >= 0)
            {
                watchList.RemoveAt(i);
            }
            terminators.Remove(watch);
            foreach (List<Selection> level in selectionStack)
            {
                foreach (Selection s in level)
                {
                    if (s.watch == watch && s.live)
                    {
                        s.live = false;
                        gathering.Remove(s);
                    }
                }
            }
        }

        /// <summary>
        /// Called when an element starts, before its watches are consulted: a subclass can add the
        /// watches that belong to the element here.
        /// </summary>
        protected internal virtual void addPrearrangedWatches()
        {
        }

        private void openWatch(Watch watch)
        {
            Terminator terminator = new Terminator();
            terminators[watch] = terminator;
            watch.open(terminator);
        }

        private int indexOf(Watch watch)
        {
            for (int i = 0; i < watchList.Count; i++)
            {
                if (ReferenceEquals(watchList[i], watch))
                {
                    return i;
                }
            }
            return -1;
        }

        private bool selects(Watch watch, FleetingNode node)
        {
            Pattern selection = watch.getSelection();
            if (selection == null)
            {
                return true;
            }
            return selection.matchesBeneathAnchor(node, watch.getAnchorNode(), context);
        }

        public override void startDocument(int properties)
        {
            FleetingDocumentNode doc = new FleetingDocumentNode(getConfiguration(), getSystemId(), multiAccumulatorWatch);
            doc.setHasChildren(true);
            startParentNode(doc, Loc.NONE);
        }

        public override void endDocument()
        {
            endParentNode(Loc.NONE);
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            FleetingElementNode element = new FleetingElementNode(elemName, type, attributes, namespaces);
            // The content detector in front of this receiver marks elements that have content.
            element.setHasChildren((properties & 0x40000) != 0);
            startParentNode(element, location);
            if (watchList.Count > 0)
            {
                foreach (AttributeInfo att in attributes)
                {
                    FleetingNode attNode = element.makeAttributeNode(att);
                    leaf(attNode);
                }
            }
        }

        public override void endElement()
        {
            endParentNode(Loc.NONE);
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            foreach (Receiver r in gatheringReceivers())
            {
                r.characters(chars, locationId, properties);
            }
            if (watchList.Count > 0 && nodeStack.Count > 0)
            {
                pendingText.Append(chars.ToString());
            }
        }

        /// <summary>Tells the watches about the text node whose pieces have arrived, if any.</summary>
        private void flushText()
        {
            if (pendingText.Length > 0)
            {
                FleetingNode text = new FleetingNode();
                text.setParent(nodeStack.Peek());
                text.setNodeKind(Type.TEXT);
                text.setStringValue(StringView.tidy(pendingText.ToString()));
                text.setTypeAnnotation(BuiltInAtomicType.UNTYPED_ATOMIC);
                pendingText.Clear();
                leaf(text);
            }
        }

        public override void processingInstruction(string name, UnicodeString data, Location locationId, int properties)
        {
            flushText();
            foreach (Receiver r in gatheringReceivers())
            {
                r.processingInstruction(name, data, locationId, properties);
            }
            if (watchList.Count > 0 && nodeStack.Count > 0)
            {
                FleetingNode pi = new FleetingNode();
                pi.setParent(nodeStack.Peek());
                pi.setNodeKind(Type.PROCESSING_INSTRUCTION);
                pi.setNodeName(new NoNamespaceName(name));
                pi.setStringValue(data.tidy());
                pi.setTypeAnnotation(BuiltInAtomicType.STRING);
                leaf(pi);
            }
        }

        public override void comment(UnicodeString content, Location locationId, int properties)
        {
            flushText();
            foreach (Receiver r in gatheringReceivers())
            {
                r.comment(content, locationId, properties);
            }
            if (watchList.Count > 0 && nodeStack.Count > 0)
            {
                FleetingNode comment = new FleetingNode();
                comment.setParent(nodeStack.Peek());
                comment.setNodeKind(Type.COMMENT);
                comment.setStringValue(content.tidy());
                comment.setTypeAnnotation(BuiltInAtomicType.STRING);
                leaf(comment);
            }
        }

        public override void setUnparsedEntity(string name, string systemID, string publicID)
        {
            foreach (Receiver r in gatheringReceivers())
            {
                r.setUnparsedEntity(name, systemID, publicID);
            }
        }

        /// <summary>
        /// A node supplied as an item is streamed as its events; other items cannot be streamed.
        /// </summary>
        public override void append(Item item, Location locationId, int properties)
        {
            if (item is NodeInfo node)
            {
                node.copy(this, CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, locationId);
            }
            else
            {
                throw new XPathException("Only nodes can be supplied to a streamed evaluation, not " + item);
            }
        }

        /// <summary>At the end of the stream, every watch still registered is closed.</summary>
        public override void close()
        {
            List<Watch> remaining = new List<Watch>(watchList);
            watchList.Clear();
            terminators.Clear();
            for (int i = remaining.Count - 1; i >= 0; i--)
            {
                remaining[i].close();
            }
        }

        public override bool usesTypeAnnotations()
        {
            return true;
        }

        private void startParentNode(FleetingParentNode node, Location location)
        {
            flushText();
            if (nodeStack.Count > 0)
            {
                node.setParent(nodeStack.Peek());
            }
            else if (!(node is FleetingDocumentNode))
            {
                // A stream with no document node: its top-level nodes share a root that is not
                // their parent.
                if (detachedRoot == null)
                {
                    detachedRoot = new FleetingDocumentNode(getConfiguration(), getSystemId(), multiAccumulatorWatch);
                }
                node.root = detachedRoot;
            }
            nodeStack.Push(node);
            List<Selection> selected = new List<Selection>();
            selectionStack.Push(selected);

            // The node's start goes to the receivers gathering the subtrees of its ancestors.
            foreach (Receiver r in gatheringReceivers())
            {
                node.notify(r);
            }

            if (node is FleetingElementNode)
            {
                addPrearrangedWatches();
            }
            foreach (Watch w in watchList)
            {
                if (w.getAnchorNode() == null)
                {
                    w.setAnchorNode(node);
                }
            }

            // Watches added while this loop runs are told about this node too.
            for (int i = 0; i < watchList.Count; i++)
            {
                Watch w = watchList[i];
                if (selects(w, node))
                {
                    Selection s = new Selection();
                    s.watch = w;
                    selected.Add(s);
                    s.receiver = w.startSelectedParentNode(node, location);
                    if (s.receiver != null)
                    {
                        // A receiver already gathering an enclosing subtree gets this one anyway.
                        if (!gatheringReceivers().Contains(s.receiver))
                        {
                            node.notify(s.receiver);
                        }
                        gathering.Add(s);
                    }
                }
            }
            dropTerminatedWatches();
        }

        private void endParentNode(Location location)
        {
            flushText();
            if (nodeStack.Count == 0)
            {
                return;
            }
            FleetingNode node = nodeStack.Peek();
            List<Selection> selected = selectionStack.Peek();
            bool isDocument = node is FleetingDocumentNode;

            // The end goes to every receiver gathering a subtree that contains the node, including
            // those gathering the node itself, which then stop gathering. Opening and closing such
            // a receiver is left to the watch that supplied it.
            foreach (Receiver r in gatheringReceivers())
            {
                if (isDocument)
                {
                    r.endDocument();
                }
                else
                {
                    r.endElement();
                }
            }
            foreach (Selection s in selected)
            {
                if (s.receiver != null)
                {
                    gathering.Remove(s);
                }
            }

            // The watches that selected the node are told of its end, innermost (last added) first.
            for (int i = selected.Count - 1; i >= 0; i--)
            {
                Selection s = selected[i];
                if (s.live && indexOf(s.watch) >= 0)
                {
                    s.watch.endSelectedParentNode(location);
                }
            }

            // Watches anchored at the node go out of scope, the last added first.
            List<Watch> ending = new List<Watch>();
            foreach (Watch w in watchList)
            {
                if (ReferenceEquals(w.getAnchorNode(), node))
                {
                    ending.Insert(0, w);
                }
            }
            foreach (Watch w in ending)
            {
                removeWatch(w);
                w.close();
            }

            selectionStack.Pop();
            nodeStack.Pop();
            dropTerminatedWatches();
        }

        /// <summary>
        /// The receivers gathering subtrees, each once even if it gathers several nested subtrees.
        /// </summary>
        private List<Receiver> gatheringReceivers()
        {
            List<Receiver> receivers = new List<Receiver>(gathering.Count);
            HashSet<Receiver> seen = new HashSet<Receiver>(ReferenceEqualityComparer.Instance);
            foreach (Selection s in gathering)
            {
                if (seen.Add(s.receiver))
                {
                    receivers.Add(s.receiver);
                }
            }
            return receivers;
        }

        /// <summary>Tells the watches about a node that is not a document or element node.</summary>
        private void leaf(FleetingNode node)
        {
            foreach (Watch w in new List<Watch>(watchList))
            {
                if (indexOf(w) >= 0 && selects(w, node))
                {
                    w.processItem(node);
                }
            }
            dropTerminatedWatches();
        }

        private void dropTerminatedWatches()
        {
            bool dropped = false;
            foreach (Watch w in new List<Watch>(watchList))
            {
                if (terminators.TryGetValue(w, out Terminator t) && t.isTerminated())
                {
                    removeWatch(w);
                    w.close();
                    dropped = true;
                }
            }
            if (dropped && watchList.Count == 0 && allowsEarlyExit())
            {
                throw new QuitParsingException(false);
            }
        }
    }
}
