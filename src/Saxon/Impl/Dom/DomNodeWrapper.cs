/*
 * Presents a .NET XmlDocument tree to the engine as XDM nodes, reading everything on demand from
 * the DOM instead of building a copy. Each wrapper holds one DOM node, the tree wrapper it belongs
 * to and its XDM kind. Wrappers for parents, children and siblings are made afresh on each call,
 * so node identity rests on Equals and GetHashCode over the DOM node. childrenOf is the one place
 * that turns DOM children into XDM children; the axes, string values, document-order positions
 * (path) and copying all build on it. An axis step gathers all its results into a list and only
 * then filters them by the node test.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Impl.Dom
{
    /// <summary>
    /// A node of the XDM data model standing for a node of a .NET XmlDocument. The tree is seen
    /// as XDM sees it: xmlns attributes are namespace declarations rather than attributes,
    /// adjacent text, CDATA and whitespace nodes form one text node (empty ones are left out),
    /// and document type declarations and XML declarations are not nodes. The nodes are untyped.
    /// </summary>
    public class DomNodeWrapper : NodeInfo
    {
        /// <summary>
        /// The namespace the DOM gives to xmlns and xmlns:p attributes; attributes in it are
        /// namespace declarations, so kindOf gives them no kind and the attribute axis and
        /// attributes() skip them.
        /// </summary>
        private const string XMLNS_URI = "http://www.w3.org/2000/xmlns/";

        /// <summary>
        /// For a text node this is the first DOM node of its run of adjacent text nodes, and the
        /// string value is read from here onwards.
        /// </summary>
        private readonly XmlNode node;
        private readonly DomDocumentTree docWrapper;
        /// <summary>
        /// One of the Type node-kind constants, fixed when the wrapper is made; it decides how
        /// every other member reads the DOM node.
        /// </summary>
        private readonly int nodeKind;

        /// <summary>
        /// Does no check of the kind; makeWrapper and wrap work it out with kindOf.
        /// </summary>
        protected DomNodeWrapper(XmlNode node, DomDocumentTree docWrapper, int nodeKind)
        {
            this.node = node;
            this.docWrapper = docWrapper;
            this.nodeKind = nodeKind;
        }

        /// <summary>Wrap a node of the XmlDocument wrapped by docWrapper.</summary>
        public static DomNodeWrapper makeWrapper(XmlNode node, DomDocumentTree docWrapper)
        {
            int kind = kindOf(node);
            // A negative kind means the node has no XDM counterpart, such as an xmlns attribute, a
            // document type or an entity reference, so it cannot be wrapped.
            if (kind < 0)
            {
                throw new ArgumentException("Node of type " + node.NodeType + " has no XDM equivalent");
            }
            return new DomNodeWrapper(node, docWrapper, kind);
        }

        /// <summary>The underlying DOM node (for a text node, the first of its DOM text nodes).</summary>
        public XmlNode getUnderlyingNode()
        {
            return node;
        }

        /// <summary>
        /// Gives -1 for node types with no XDM counterpart; the four text-like DOM types all map to
        /// one kind, which is what lets textRun and childrenOf treat a mixed run of text, CDATA and
        /// whitespace as one node.
        /// </summary>
        private static int kindOf(XmlNode n)
        {
            switch (n.NodeType)
            {
                case XmlNodeType.Document: return Type.DOCUMENT;
                case XmlNodeType.Element: return Type.ELEMENT;
                case XmlNodeType.Attribute: return n.NamespaceURI == XMLNS_URI ? -1 : Type.ATTRIBUTE;
                case XmlNodeType.Text:
                case XmlNodeType.CDATA:
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace: return Type.TEXT;
                case XmlNodeType.Comment: return Type.COMMENT;
                case XmlNodeType.ProcessingInstruction: return Type.PROCESSING_INSTRUCTION;
                default: return -1;
            }
        }

        private static bool isText(XmlNode n)
        {
            return n != null && kindOf(n) == Type.TEXT;
        }

        /// <summary>
        /// Unlike makeWrapper, this checks nothing; callers pass only nodes that childrenOf,
        /// getParent or the attribute axis have already found to have an XDM kind.
        /// </summary>
        private DomNodeWrapper wrap(XmlNode n)
        {
            return new DomNodeWrapper(n, docWrapper, kindOf(n));
        }

        /// <summary>The text of the run of adjacent DOM text nodes starting at n.</summary>
        private static string textRun(XmlNode n)
        {
            StringBuilder sb = new StringBuilder();
            // Reads forward while siblings are text-like: a Text "ab", a CDATA "cd" and a
            // Whitespace " " in a row give "abcd ".
            for (XmlNode t = n; isText(t); t = t.NextSibling)
            {
                sb.Append(t.Value);
            }
            return sb.ToString();
        }

        /// <summary>The XDM children of a DOM node: text runs are merged, empty runs and non-XDM nodes left out.</summary>
        private List<DomNodeWrapper> childrenOf(XmlNode parent)
        {
            var result = new List<DomNodeWrapper>();
            // Only document and element nodes can have XDM children; any other kind gives an empty
            // list.
            if (parent.NodeType != XmlNodeType.Document && parent.NodeType != XmlNodeType.Element)
            {
                return result;
            }
            XmlNode c = parent.FirstChild;
            while (c != null)
            {
                int kind = kindOf(c);
                if (kind == Type.TEXT)
                {
                    XmlNode first = c;
                    // The whole run is measured, not just its first node, so a run is dropped only
                    // when all its nodes are empty.
                    bool empty = textRun(first).Length == 0;
                    // Moves to the last node of the run so that the NextSibling step below passes
                    // the whole run; the run is represented by its first node, which is where
                    // textRun starts reading.
                    while (isText(c.NextSibling))
                    {
                        c = c.NextSibling;
                    }
                    if (!empty)
                    {
                        result.Add(wrap(first));
                    }
                }
                else if (kind >= 0)
                {
                    // Kinds with no XDM counterpart, such as entity references and document type
                    // nodes, are left out here together with everything inside them.
                    result.Add(wrap(c));
                }
                c = c.NextSibling;
            }
            return result;
        }

        public TreeInfo getTreeInfo()
        {
            return docWrapper;
        }

        public int getNodeKind()
        {
            return nodeKind;
        }

        public UnicodeString getUnicodeStringValue()
        {
            return StringView.of(stringValue());
        }

        private string stringValue()
        {
            switch (nodeKind)
            {
                case Type.TEXT:
                    return textRun(node);
                case Type.DOCUMENT:
                case Type.ELEMENT:
                    StringBuilder sb = new StringBuilder();
                    appendText(node, sb);
                    return sb.ToString();
                default:
                    // Attributes, comments and processing instructions use the DOM value: the
                    // attribute value, the comment text or the instruction's data; null becomes
                    // "".
                    return node.Value ?? "";
            }
        }

        /// <summary>
        /// Unlike childrenOf, this descends into entity references, so their text counts in the
        /// string value; comments and processing instructions add nothing.
        /// </summary>
        private static void appendText(XmlNode n, StringBuilder sb)
        {
            for (XmlNode c = n.FirstChild; c != null; c = c.NextSibling)
            {
                if (isText(c))
                {
                    sb.Append(c.Value);
                }
                else if (c.NodeType == XmlNodeType.Element || c.NodeType == XmlNodeType.EntityReference)
                {
                    appendText(c, sb);
                }
            }
        }

        public AtomicSequence atomize()
        {
            // Comments and processing instructions atomize to xs:string, every other kind to
            // xs:untypedAtomic, since these nodes carry no type annotations.
            if (nodeKind == Type.COMMENT || nodeKind == Type.PROCESSING_INSTRUCTION)
            {
                return new StringValue(getUnicodeStringValue());
            }
            return new UntypedAtomicValue(getUnicodeStringValue());
        }

        public SchemaType getSchemaType()
        {
            // Text, comment and processing-instruction nodes fall to the default and have no
            // schema type here.
            switch (nodeKind)
            {
                case Type.ELEMENT:
                case Type.DOCUMENT:
                    return Untyped.getInstance();
                case Type.ATTRIBUTE:
                    return BuiltInAtomicType.UNTYPED_ATOMIC;
                default:
                    return null;
            }
        }

        public string getLocalPart()
        {
            switch (nodeKind)
            {
                case Type.ELEMENT:
                case Type.ATTRIBUTE:
                    return node.LocalName;
                // A processing instruction's name is its target, which the DOM gives as Name.
                case Type.PROCESSING_INSTRUCTION:
                    return node.Name;
                default:
                    return "";
            }
        }

        public string getURI()
        {
            // Only elements and attributes can be in a namespace; processing-instruction names
            // never are, so they get "".
            return nodeKind == Type.ELEMENT || nodeKind == Type.ATTRIBUTE ? node.NamespaceURI : "";
        }

        public string getPrefix()
        {
            return nodeKind == Type.ELEMENT || nodeKind == Type.ATTRIBUTE ? node.Prefix : "";
        }

        public string getDisplayName()
        {
            string prefix = getPrefix();
            return prefix.Length == 0 ? getLocalPart() : prefix + ":" + getLocalPart();
        }

        public bool hasFingerprint()
        {
            return false;
        }

        /// <summary>The fingerprint of the node's name in the configuration's name pool, or -1 for an unnamed node.</summary>
        public int getFingerprint()
        {
            // No fingerprint is stored on the node, so it is worked out again from the name on
            // every call.
            if (nodeKind == Type.ELEMENT || nodeKind == Type.ATTRIBUTE || nodeKind == Type.PROCESSING_INSTRUCTION)
            {
                return docWrapper.getConfiguration().getNamePool().allocateFingerprint(getURI(), getLocalPart());
            }
            return -1;
        }

        public NodeInfo getParent()
        {
            // The DOM gives an attribute no ParentNode, so its element is taken from OwnerElement.
            XmlNode p = nodeKind == Type.ATTRIBUTE ? ((XmlAttribute)node).OwnerElement : node.ParentNode;
            // Entity reference nodes are not XDM nodes, so they are passed through and the first
            // node above them becomes the XDM parent.
            while (p != null && p.NodeType == XmlNodeType.EntityReference)
            {
                p = p.ParentNode;
            }
            // A parent of a kind with no XDM counterpart, such as a document fragment, ends the
            // chain, so the node then counts as a root.
            return p == null || kindOf(p) < 0 ? null : wrap(p);
        }

        public NodeInfo getRoot()
        {
            NodeInfo n = this;
            NodeInfo p;
            while ((p = n.getParent()) != null)
            {
                n = p;
            }
            return n;
        }

        public bool hasChildNodes()
        {
            // Uses the full XDM child list, so an element whose only DOM children are empty text
            // nodes has no children.
            return childrenOf(node).Count != 0;
        }

        public string getAttributeValue(string uri, string local)
        {
            if (nodeKind != Type.ELEMENT)
            {
                return null;
            }
            // A null URI is taken as no namespace; non-elements answered null above, as only
            // elements carry attributes.
            XmlAttribute att = ((XmlElement)node).GetAttributeNode(local, uri ?? "");
            return att == null ? null : att.Value;
        }

        public AttributeMap attributes()
        {
            // An element whose only DOM attributes are xmlns declarations also yields the empty
            // map, through the check after the loop.
            if (nodeKind != Type.ELEMENT || node.Attributes == null || node.Attributes.Count == 0)
            {
                return EmptyAttributeMap.getInstance();
            }
            var list = new List<AttributeInfo>();
            foreach (XmlAttribute att in node.Attributes)
            {
                if (att.NamespaceURI == XMLNS_URI)
                {
                    continue;
                }
                // A name in no namespace is held as a bare local name; a namespaced name keeps its
                // prefix with the URI and local name.
                NodeName name = att.NamespaceURI.Length == 0
                    ? (NodeName)new NoNamespaceName(att.LocalName)
                    : new FingerprintedQName(att.Prefix, att.NamespaceURI, att.LocalName);
                list.Add(new AttributeInfo(name, BuiltInAtomicType.UNTYPED_ATOMIC, att.Value, Loc.NONE, 0));
            }
            return list.Count == 0 ? EmptyAttributeMap.getInstance() : SequenceTool.attributeMapFromList(list);
        }

        public NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer)
        {
            var list = new List<NamespaceBinding>();
            if (nodeKind == Type.ELEMENT && node.Attributes != null)
            {
                foreach (XmlAttribute att in node.Attributes)
                {
                    if (att.NamespaceURI == XMLNS_URI)
                    {
                        // For xmlns:p="u" the DOM gives prefix "xmlns" and local name p, so the
                        // binding is p to u; a plain xmlns="u" has an empty prefix and becomes the
                        // default binding, "" to u.
                        list.Add(new NamespaceBinding(att.Prefix == "xmlns" ? att.LocalName : "", att.Value));
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>The in-scope namespaces of an element (null for other nodes).</summary>
        public NamespaceMap getAllNamespaces()
        {
            if (nodeKind != Type.ELEMENT)
            {
                return null;
            }
            // Inherits the parent element's in-scope namespaces by recursion up the tree; under a
            // document node it starts from an empty map.
            NodeInfo parent = getParent();
            NamespaceMap map = parent != null && parent.getNodeKind() == Type.ELEMENT
                ? parent.getAllNamespaces() : NamespaceMap.emptyMap();
            // Bindings declared here are put after the inherited ones, so they override a binding
            // of the same prefix.
            foreach (NamespaceBinding b in getDeclaredNamespaces(null))
            {
                map = map.put(b.getPrefix(), b.getURI());
            }
            // A document built in memory may use prefixes it never declares.
            map = map.put(node.Prefix, node.NamespaceURI);
            // Prefixed namespaced attributes add their own binding for the same reason as the
            // element's name; unprefixed attributes are in no namespace and need none.
            foreach (XmlAttribute att in node.Attributes)
            {
                if (att.NamespaceURI.Length != 0 && att.NamespaceURI != XMLNS_URI && att.Prefix.Length != 0)
                {
                    map = map.put(att.Prefix, att.NamespaceURI);
                }
            }
            return map;
        }

        public AxisIterator iterateAxis(int axisNumber, NodePredicate nodeTest)
        {
            if (axisNumber == AxisInfo.NAMESPACE)
            {
                // The namespace nodes are built by NamespaceNode for an element; any other kind
                // has none, so the iterator is empty.
                return nodeKind == Type.ELEMENT ? NamespaceNode.makeIterator(this, nodeTest) : new NodeListIterator(new List<NodeInfo>());
            }
            var nodes = new List<NodeInfo>();
            switch (axisNumber)
            {
                case AxisInfo.SELF:
                    nodes.Add(this);
                    break;
                case AxisInfo.PARENT:
                    NodeInfo p = getParent();
                    if (p != null)
                    {
                        nodes.Add(p);
                    }
                    break;
                case AxisInfo.ANCESTOR_OR_SELF:
                    nodes.Add(this);
                    // Reverse axes (ancestor, ancestor-or-self, preceding-sibling, preceding) are
                    // listed nearest node first, that is in reverse document order.
                    addAncestors(nodes);
                    break;
                case AxisInfo.ANCESTOR:
                    addAncestors(nodes);
                    break;
                case AxisInfo.ATTRIBUTE:
                    if (nodeKind == Type.ELEMENT)
                    {
                        // Attributes come in the DOM's order, with xmlns declarations left out.
                        foreach (XmlAttribute att in node.Attributes)
                        {
                            if (att.NamespaceURI != XMLNS_URI)
                            {
                                nodes.Add(wrap(att));
                            }
                        }
                    }
                    break;
                case AxisInfo.CHILD:
                    nodes.AddRange(childrenOf(node));
                    break;
                case AxisInfo.DESCENDANT_OR_SELF:
                    nodes.Add(this);
                    addDescendants(this, nodes);
                    break;
                case AxisInfo.DESCENDANT:
                    addDescendants(this, nodes);
                    break;
                case AxisInfo.FOLLOWING_SIBLING:
                    nodes.AddRange(siblings(true));
                    break;
                case AxisInfo.PRECEDING_SIBLING:
                    nodes.AddRange(siblings(false));
                    break;
                case AxisInfo.FOLLOWING:
                    addFollowing(nodes);
                    break;
                case AxisInfo.PRECEDING:
                    addPreceding(nodes, false);
                    break;
                case AxisInfo.PRECEDING_OR_ANCESTOR:
                    addPreceding(nodes, true);
                    break;
                default:
                    throw new ArgumentException("Unknown axis number " + axisNumber);
            }
            if (nodeTest != null)
            {
                // The test is applied once the list is complete; a null test keeps every node.
                nodes = nodes.FindAll(n => nodeTest.test(n));
            }
            return new NodeListIterator(nodes);
        }

        private void addAncestors(List<NodeInfo> nodes)
        {
            for (NodeInfo a = getParent(); a != null; a = a.getParent())
            {
                nodes.Add(a);
            }
        }

        /// <summary>
        /// Depth-first and pre-order, so descendants come in document order; start itself is not
        /// added.
        /// </summary>
        private void addDescendants(DomNodeWrapper start, List<NodeInfo> nodes)
        {
            foreach (DomNodeWrapper c in childrenOf(start.node))
            {
                nodes.Add(c);
                addDescendants(c, nodes);
            }
        }

        /// <summary>The siblings after this node in document order, or those before it in reverse order.</summary>
        private List<DomNodeWrapper> siblings(bool following)
        {
            var result = new List<DomNodeWrapper>();
            // Attributes and documents have no siblings, and neither has a node whose parent is
            // not an XDM node.
            if (nodeKind == Type.ATTRIBUTE || nodeKind == Type.DOCUMENT)
            {
                return result;
            }
            DomNodeWrapper parent = (DomNodeWrapper)getParent();
            if (parent == null)
            {
                return result;
            }
            List<DomNodeWrapper> all = childrenOf(parent.node);
            // Found by Equals in a freshly built child list; this works for text runs because both
            // lists wrap the run's first DOM node.
            int index = all.FindIndex(w => w.Equals(this));
            if (following)
            {
                for (int i = index + 1; i < all.Count; i++)
                {
                    result.Add(all[i]);
                }
            }
            else
            {
                for (int i = index - 1; i >= 0; i--)
                {
                    result.Add(all[i]);
                }
            }
            return result;
        }

        private void addFollowing(List<NodeInfo> nodes)
        {
            DomNodeWrapper start = this;
            if (nodeKind == Type.ATTRIBUTE)
            {
                // The following nodes of an attribute start with its element's descendants.
                start = (DomNodeWrapper)getParent();
                addDescendants(start, nodes);
            }
            // Climbs from the start node through its ancestors, adding at each level the later
            // siblings and their subtrees, so the result is in document order; the start node's
            // own descendants are not included, apart from those an attribute's element added
            // above.
            for (DomNodeWrapper n = start; n != null; n = (DomNodeWrapper)n.getParent())
            {
                foreach (DomNodeWrapper s in n.siblings(true))
                {
                    nodes.Add(s);
                    addDescendants(s, nodes);
                }
            }
        }

        /// <summary>The nodes before this one in reverse document order, with or without its ancestors.</summary>
        private void addPreceding(List<NodeInfo> nodes, bool includeAncestors)
        {
            // Collects the tree in document order up to this node, then reverses it.
            var inOrder = new List<NodeInfo>();
            var ancestors = new HashSet<NodeInfo>();
            for (NodeInfo a = getParent(); a != null; a = a.getParent())
            {
                ancestors.Add(a);
            }
            DomNodeWrapper root = (DomNodeWrapper)getRoot();
            // For an attribute the walk stops at its element, because the attribute comes after
            // its element and before the element's children.
            DomNodeWrapper self = nodeKind == Type.ATTRIBUTE ? (DomNodeWrapper)getParent() : this;
            collectBefore(root, self, inOrder);
            for (int i = inOrder.Count - 1; i >= 0; i--)
            {
                NodeInfo n = inOrder[i];
                // Example: for C, the second child of element A under the document, with first
                // child B containing B1, inOrder is document, A, B, B1; reversed and with the
                // document and the ancestor A skipped, the preceding axis gives B1 then B.
                if (n.getNodeKind() == Type.DOCUMENT || (!includeAncestors && ancestors.Contains(n)))
                {
                    continue;
                }
                nodes.Add(n);
            }
            if (nodeKind == Type.ATTRIBUTE && includeAncestors)
            {
                // The attribute's own element precedes it and is one of its ancestors.
                nodes.Insert(0, self);
            }
        }

        /// <summary>Add the nodes before target in document order, in that order; true once target is reached.</summary>
        private static bool collectBefore(DomNodeWrapper n, DomNodeWrapper target, List<NodeInfo> result)
        {
            // Pre-order walk: each node is added before its children, and the walk stops at
            // target, so target and everything after it are left out.
            if (n.Equals(target))
            {
                return true;
            }
            result.Add(n);
            foreach (DomNodeWrapper c in n.childrenOf(n.node))
            {
                if (collectBefore(c, target, result))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The positions, from the root, that lead to this node: attributes come before children.</summary>
        private List<int> path()
        {
            // Steps run from the root downwards; a child of the root has a single step and the
            // root itself an empty path.
            var steps = new List<int>();
            DomNodeWrapper n = this;
            while (true)
            {
                DomNodeWrapper parent = (DomNodeWrapper)n.getParent();
                if (parent == null)
                {
                    break;
                }
                if (n.nodeKind == Type.ATTRIBUTE)
                {
                    int i = 0;
                    foreach (XmlAttribute att in parent.node.Attributes)
                    {
                        if (att == n.node)
                        {
                            break;
                        }
                        i++;
                    }
                    // Subtracting 100000000 makes an attribute's step negative, so compareOrder
                    // puts it before every child position of the same element, and generateId adds
                    // the amount back; an attribute at index 2 gives -99999998 and prints as "a2".
                    // The index counts every DOM attribute, xmlns ones included.
                    steps.Insert(0, i - 100000000);
                }
                else
                {
                    // The index is the position among XDM children, so a merged text run counts
                    // once and left-out nodes not at all.
                    steps.Insert(0, childrenOf(parent.node).FindIndex(w => w.Equals(n)));
                }
                n = parent;
            }
            return steps;
        }

        public int compareOrder(NodeInfo other)
        {
            if (Equals(other))
            {
                return 0;
            }
            // Nodes of different trees are ordered by their trees' document numbers; a node of
            // another class counts as long.MaxValue, so this node sorts before it.
            if (!(other is DomNodeWrapper o) || o.docWrapper != docWrapper)
            {
                long b = other is DomNodeWrapper o2 ? o2.docWrapper.getDocumentNumber() : long.MaxValue;
                return docWrapper.getDocumentNumber() < b ? -1 : 1;
            }
            List<int> p1 = path();
            List<int> p2 = o.path();
            // The first differing step decides: [0,2] against [0,3] gives -1. When one path is a
            // prefix of the other, the shorter one belongs to an ancestor and comes first: [0]
            // against [0,1] gives -1.
            for (int i = 0; i < Math.Min(p1.Count, p2.Count); i++)
            {
                if (p1[i] != p2[i])
                {
                    return p1[i] < p2[i] ? -1 : 1;
                }
            }
            return p1.Count < p2.Count ? -1 : 1;
        }

        /// <summary>An identifier of the node, unique among the wrapped trees: tree number and path.</summary>
        public void generateId(Saxon.Ejava.lang.StringBuilder buffer)
        {
            // For example, in tree 3 the second child of the root's first child gives "d3n0n1".
            buffer.append("d" + docWrapper.getDocumentNumber());
            foreach (int step in path())
            {
                buffer.append(step < 0 ? "a" + (step + 100000000) : "n" + step);
            }
        }

        /// <summary>Send the node, with its subtree, to the receiver as events.</summary>
        public void copy(Receiver @out, int copyOptions, Location locationId)
        {
            // A null location becomes Loc.NONE for every event sent.
            Location loc = locationId ?? Loc.NONE;
            switch (nodeKind)
            {
                case Type.DOCUMENT:
                    @out.startDocument(0);
                    foreach (DomNodeWrapper c in childrenOf(node))
                    {
                        c.copy(@out, copyOptions, loc);
                    }
                    @out.endDocument();
                    break;
                case Type.ELEMENT:
                    NodeName name = node.NamespaceURI.Length == 0
                        ? (NodeName)new NoNamespaceName(node.LocalName)
                        : new FingerprintedQName(node.Prefix, node.NamespaceURI, node.LocalName);
                    // The element is given its full in-scope namespaces, not just its own
                    // declarations, so a copied subtree keeps every binding its names use.
                    @out.startElement(name, Untyped.getInstance(), attributes(), getAllNamespaces(), loc, 0);
                    foreach (DomNodeWrapper c in childrenOf(node))
                    {
                        c.copy(@out, copyOptions, loc);
                    }
                    @out.endElement();
                    break;
                case Type.TEXT:
                    @out.characters(getUnicodeStringValue(), loc, 0);
                    break;
                case Type.COMMENT:
                    @out.comment(getUnicodeStringValue(), loc, 0);
                    break;
                case Type.PROCESSING_INSTRUCTION:
                    @out.processingInstruction(node.Name, getUnicodeStringValue(), loc, 0);
                    break;
                default:
                    // Only attributes reach this branch, since this class never makes nodes of the
                    // namespace kind.
                    throw new InvalidOperationException("An attribute cannot be copied on its own to a receiver");
            }
        }

        public ActiveSource asActiveSource()
        {
            return new NodeSource(this);
        }

        public string getBaseURI()
        {
            string b = node.BaseURI;
            // An empty DOM base URI falls back to the tree's system ID.
            return string.IsNullOrEmpty(b) ? docWrapper.getSystemId() : b;
        }

        public string getSystemId()
        {
            return docWrapper.getSystemId();
        }

        public string getPublicId()
        {
            return null;
        }

        /// <summary>
        /// The DOM keeps no line or column positions, so both are reported as -1.
        /// </summary>
        public int getLineNumber()
        {
            return -1;
        }

        public int getColumnNumber()
        {
            return -1;
        }

        /// <summary>The node does not change, so it serves as its own saved location.</summary>
        public Location saveLocation()
        {
            return this;
        }

        public override bool Equals(object obj)
        {
            // Wrappers are made afresh on each navigation step, so equality rests on wrapping the
            // same DOM node with the same kind, not on the wrapper's identity.
            return obj is DomNodeWrapper other && other.node == node && other.nodeKind == nodeKind;
        }

        public override int GetHashCode()
        {
            // Identity hash of the DOM node, consistent with Equals since equal wrappers share the
            // same node.
            return RuntimeHelpers.GetHashCode(node);
        }

        /// <summary>Iterates over a list of nodes already gathered.</summary>
        private sealed class NodeListIterator : AxisIterator
        {
            private readonly List<NodeInfo> nodes;
            private int index;

            public NodeListIterator(List<NodeInfo> nodes)
            {
                this.nodes = nodes;
            }

            public NodeInfo next()
            {
                // Returns null once the list is used up, which ends the iteration.
                return index < nodes.Count ? nodes[index++] : null;
            }
        }

        /// <summary>The node as a source: delivering it sends its events to a receiver.</summary>
        private sealed class NodeSource : ActiveSource
        {
            private readonly DomNodeWrapper node;
            private string systemId;

            public NodeSource(DomNodeWrapper node)
            {
                this.node = node;
                // Starts from the tree's system ID; setSystemId may replace it.
                systemId = node.getSystemId();
            }

            public void deliver(Receiver receiver, ParseOptions options)
            {
                // The receiver is opened before the node's events and closed after them, so a
                // document node arrives as a complete document; an attribute node makes copy
                // throw.
                receiver.open();
                node.copy(receiver, 0, Loc.NONE);
                receiver.close();
            }

            public void setSystemId(string systemId)
            {
                this.systemId = systemId;
            }

            public string getSystemId()
            {
                return systemId;
            }
        }
    }
}
