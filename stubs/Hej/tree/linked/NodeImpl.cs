// Plain stand-in for the core engine's linked-tree NodeImpl: only the members that src/ calls or overrides.
using System;
using Type = Saxon.Hej.type.Type;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;
using StringBuilder = Saxon.Ejava.lang.StringBuilder;

namespace Saxon.Hej.tree.linked
{
    /// <summary>
    /// A node of a tree held in memory as linked objects. Navigation along every axis is worked
    /// out from the parent link, the list of children and the list of attributes.
    /// </summary>
    public abstract class NodeImpl : NodeInfo
    {
        private static long nextDocumentNumber = 0;

        protected NodeInfo parentNode;
        protected int siblingIndex = -1;
        protected int sequenceNumber = 0;
        private TreeInfo treeInfo;
        protected Configuration config;
        protected List<NodeInfo> childNodes;

        // ---- structure (overridden by nodes that have children or attributes) ----

        /// <summary>The child nodes, in document order (empty for leaf nodes).</summary>
        protected internal virtual IList<NodeInfo> childList()
        {
            return childNodes == null ? (IList<NodeInfo>)Array.Empty<NodeInfo>() : childNodes;
        }

        /// <summary>Appends a child node (used while building the tree).</summary>
        public virtual void addChild(NodeImpl child)
        {
            if (childNodes == null)
            {
                childNodes = new List<NodeInfo>();
            }
            child.parentNode = this;
            child.siblingIndex = childNodes.Count;
            childNodes.Add(child);
        }

        /// <summary>Sets the configuration; called on the root of a tree by whoever makes it.</summary>
        public virtual void setConfiguration(Configuration config) { this.config = config; }

        /// <summary>The attribute nodes, in order (empty except for elements).</summary>
        protected internal virtual IList<NodeInfo> attributeNodes() { return Array.Empty<NodeInfo>(); }

        /// <summary>The namespace nodes (empty except for elements).</summary>
        protected internal virtual IList<NodeInfo> namespaceNodes() { return Array.Empty<NodeInfo>(); }

        public virtual NodeInfo getParent() { return parentNode; }
        public virtual void setSequenceNumber(int seq) { sequenceNumber = seq; }

        public abstract int getNodeKind();

        // ---- names ----

        public virtual NodeName getNodeName() { return null; }
        public virtual bool hasFingerprint() { return getNodeName() == null || getNodeName().hasFingerprint(); }
        public virtual int getFingerprint()
        {
            NodeName n = getNodeName();
            return n == null ? -1 : n.obtainFingerprint(getNamePool());
        }
        public virtual string getLocalPart() { NodeName n = getNodeName(); return n == null ? "" : n.getLocalPart(); }
        public virtual string getURI() { NodeName n = getNodeName(); return n == null ? "" : n.getURI(); }
        public virtual string getPrefix() { NodeName n = getNodeName(); return n == null ? "" : n.getPrefix(); }
        public virtual string getDisplayName() { NodeName n = getNodeName(); return n == null ? "" : n.getDisplayName(); }

        // ---- tree ----

        public virtual TreeInfo getTreeInfo()
        {
            NodeInfo root = getRoot();
            if (root is NodeImpl r && r != this)
            {
                return r.getTreeInfo();
            }
            if (treeInfo == null)
            {
                // In Saxon's linked tree the document node is itself the TreeInfo. Here the root
                // instead makes a separate LinkedTreeInfo on the first request and keeps it. The
                // configuration and the document number are captured at that moment, so
                // setConfiguration on the root must come before the first call. Trees are numbered
                // in order of first use, not build order: a tree first asked after another gets
                // the higher number and sorts after it in compareOrder.
                treeInfo = new LinkedTreeInfo(this, getConfigurationOrNull(), System.Threading.Interlocked.Increment(ref nextDocumentNumber));
            }
            return treeInfo;
        }

        /// <summary>The configuration, held by the root of the tree.</summary>
        protected virtual Configuration getConfigurationOrNull()
        {
            NodeInfo root = getRoot();
            if (root is NodeImpl r && r != this)
            {
                return r.getConfigurationOrNull();
            }
            return config;
        }

        public virtual Configuration getConfiguration() { return getTreeInfo().getConfiguration(); }
        public virtual NamePool getNamePool() { return getConfiguration().getNamePool(); }

        public virtual NodeInfo getRoot()
        {
            NodeInfo n = this;
            while (n.getParent() != null)
            {
                n = n.getParent();
            }
            return n;
        }

        public virtual NodeInfo getNextSibling()
        {
            if (parentNode is NodeImpl p && siblingIndex >= 0 && getNodeKind() != Type.ATTRIBUTE && getNodeKind() != Type.NAMESPACE)
            {
                IList<NodeInfo> sibs = p.childList();
                return siblingIndex + 1 < sibs.Count ? sibs[siblingIndex + 1] : null;
            }
            return null;
        }

        public virtual NodeInfo getPreviousSibling()
        {
            if (parentNode is NodeImpl p && siblingIndex > 0 && getNodeKind() != Type.ATTRIBUTE && getNodeKind() != Type.NAMESPACE)
            {
                return p.childList()[siblingIndex - 1];
            }
            return null;
        }

        public virtual bool hasChildNodes() { return childList().Count != 0; }

        // ---- values ----

        public virtual Genre getGenre() { return Genre.NODE; }
        public abstract UnicodeString getUnicodeStringValue();
        public virtual string getStringValue() { return getUnicodeStringValue().ToString(); }
        public virtual bool effectiveBooleanValue() { return true; }

        public virtual SchemaType getSchemaType()
        {
            int kind = getNodeKind();
            if (kind == Type.ELEMENT || kind == Type.DOCUMENT)
            {
                return Untyped.getInstance();
            }
            if (kind == Type.ATTRIBUTE)
            {
                return BuiltInAtomicType.UNTYPED_ATOMIC;
            }
            return null;
        }

        /// <summary>
        /// Atomizes the node: an untyped node gives its string value as xs:untypedAtomic (comments,
        /// processing instructions and namespace nodes give xs:string).
        /// </summary>
        public virtual AtomicSequence atomize()
        {
            int kind = getNodeKind();
            if (kind == Type.COMMENT || kind == Type.PROCESSING_INSTRUCTION || kind == Type.NAMESPACE)
            {
                return new StringValue(getUnicodeStringValue());
            }
            SchemaType type = getSchemaType();
            if (type == null || type == Untyped.getInstance() || type == BuiltInAtomicType.UNTYPED_ATOMIC)
            {
                return new UntypedAtomicValue(getUnicodeStringValue());
            }
            throw new NotSupportedException("atomizing a node with a schema type annotation: needs the full engine, which this stand-in does not contain");
        }

        // ---- location ----

        public virtual string getSystemId()
        {
            NodeInfo p = getParent();
            return p == null ? null : p.getSystemId();
        }
        public virtual void setSystemId(string systemId) { }
        public virtual string getBaseURI()
        {
            NodeInfo p = getParent();
            return p == null ? getSystemId() : p.getBaseURI();
        }
        public virtual string getPublicId() { return null; }
        public virtual int getLineNumber() { NodeInfo p = getParent(); return p == null ? -1 : p.getLineNumber(); }
        public virtual int getColumnNumber() { NodeInfo p = getParent(); return p == null ? -1 : p.getColumnNumber(); }
        public virtual Location saveLocation() { return this; }

        // ---- identity and order ----

        public virtual int compareOrder(NodeInfo other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }
            if (other is NodeImpl o && ReferenceEquals(getRoot(), o.getRoot()))
            {
                // Order comes from the two paths from the root, compared at the first point where
                // they differ, rather than from the sequence numbers Saxon's linked tree compares,
                // so setSequenceNumber has no effect on it. Example: /a/b and /a/c give the paths
                // [doc, a, b] and [doc, a, c], which differ at index 2; child indexes 0 and 1 give
                // -1.
                List<NodeInfo> a = pathFromRoot(this);
                List<NodeInfo> b = pathFromRoot(o);
                int i = 0;
                while (i < a.Count && i < b.Count && ReferenceEquals(a[i], b[i]))
                {
                    i++;
                }
                if (i == a.Count) return -1;   // this is an ancestor of other
                if (i == b.Count) return +1;   // other is an ancestor of this
                return orderKey(a[i]).CompareTo(orderKey(b[i]));
            }
            long d1 = getTreeInfo().getDocumentNumber();
            long d2 = other.getTreeInfo().getDocumentNumber();
            return d1.CompareTo(d2);
        }

        private static List<NodeInfo> pathFromRoot(NodeInfo n)
        {
            List<NodeInfo> path = new List<NodeInfo>();
            while (n != null)
            {
                path.Insert(0, n);
                n = n.getParent();
            }
            return path;
        }

        /// <summary>Orders siblings: namespaces first, then attributes, then children.</summary>
        private static long orderKey(NodeInfo n)
        {
            NodeImpl ni = n as NodeImpl;
            int index = ni == null ? 0 : ni.siblingIndex;
            int kind = n.getNodeKind();
            if (kind == Type.NAMESPACE) return index - 2000000000L;
            if (kind == Type.ATTRIBUTE) return index - 1000000000L;
            return index;
        }

        public virtual bool isSameNodeInfo(NodeInfo other) { return Equals(other); }

        public virtual void generateId(StringBuilder buffer)
        {
            NodeInfo p = getParent();
            if (p == null)
            {
                buffer.append("d" + getTreeInfo().getDocumentNumber());
            }
            else
            {
                p.generateId(buffer);
                buffer.append((getNodeKind() == Type.ATTRIBUTE ? "a" : getNodeKind() == Type.NAMESPACE ? "n" : "c") + siblingIndex);
            }
        }

        // ---- axes ----

        public virtual AxisIterator iterateAxis(int axisNumber) { return iterateAxis(axisNumber, null); }

        public virtual AxisIterator iterateAxis(int axisNumber, NodePredicate nodeTest)
        {
            // The whole axis is collected into a list before the first node is handed out, whereas
            // Saxon's linked-tree iterators are lazy. Reading only the first node of a descendant
            // or following axis therefore still walks the whole subtree or document.
            List<NodeInfo> result = new List<NodeInfo>();
            if (axisNumber == AxisInfo.SELF)
            {
                result.Add(this);
            }
            else if (axisNumber == AxisInfo.PARENT)
            {
                if (getParent() != null) result.Add(getParent());
            }
            else if (axisNumber == AxisInfo.ANCESTOR || axisNumber == AxisInfo.ANCESTOR_OR_SELF)
            {
                NodeInfo n = axisNumber == AxisInfo.ANCESTOR ? getParent() : this;
                while (n != null)
                {
                    result.Add(n);
                    n = n.getParent();
                }
            }
            else if (axisNumber == AxisInfo.CHILD)
            {
                result.AddRange(childList());
            }
            else if (axisNumber == AxisInfo.ATTRIBUTE)
            {
                result.AddRange(attributeNodes());
            }
            else if (axisNumber == AxisInfo.NAMESPACE)
            {
                result.AddRange(namespaceNodes());
            }
            else if (axisNumber == AxisInfo.DESCENDANT || axisNumber == AxisInfo.DESCENDANT_OR_SELF)
            {
                if (axisNumber == AxisInfo.DESCENDANT_OR_SELF) result.Add(this);
                addDescendants(this, result);
            }
            else if (axisNumber == AxisInfo.FOLLOWING_SIBLING)
            {
                for (NodeInfo n = getNextSibling(); n != null; n = ((NodeImpl)n).getNextSibling()) result.Add(n);
            }
            else if (axisNumber == AxisInfo.PRECEDING_SIBLING)
            {
                for (NodeInfo n = getPreviousSibling(); n != null; n = ((NodeImpl)n).getPreviousSibling()) result.Add(n);
            }
            else if (axisNumber == AxisInfo.FOLLOWING)
            {
                NodeInfo start = this;
                if (getNodeKind() == Type.ATTRIBUTE || getNodeKind() == Type.NAMESPACE)
                {
                    start = getParent();
                    if (start is NodeImpl s)
                    {
                        addDescendants(s, result);
                    }
                }
                for (NodeInfo a = start; a is NodeImpl an; a = a.getParent())
                {
                    for (NodeInfo n = an.getNextSibling(); n != null; n = ((NodeImpl)n).getNextSibling())
                    {
                        result.Add(n);
                        addDescendants((NodeImpl)n, result);
                    }
                }
            }
            else if (axisNumber == AxisInfo.PRECEDING || axisNumber == AxisInfo.PRECEDING_OR_ANCESTOR)
            {
                bool withAncestors = axisNumber == AxisInfo.PRECEDING_OR_ANCESTOR;
                NodeInfo start = this;
                if (getNodeKind() == Type.ATTRIBUTE || getNodeKind() == Type.NAMESPACE)
                {
                    start = getParent();
                    if (withAncestors && start != null) result.Add(start);
                }
                for (NodeInfo a = start; a is NodeImpl an; a = a.getParent())
                {
                    for (NodeInfo n = an.getPreviousSibling(); n != null; n = ((NodeImpl)n).getPreviousSibling())
                    {
                        List<NodeInfo> sub = new List<NodeInfo>();
                        sub.Add(n);
                        addDescendants((NodeImpl)n, sub);
                        sub.Reverse();
                        result.AddRange(sub);
                    }
                    if (withAncestors && a.getParent() != null) result.Add(a.getParent());
                }
            }
            else
            {
                throw new ArgumentException("Unknown axis number " + axisNumber);
            }
            if (nodeTest != null)
            {
                result = result.FindAll(n => Saxon.Hej.tree.util.Navigator.matches(nodeTest, n));
            }
            return new NodeListIterator(result);
        }

        private static void addDescendants(NodeInfo n, List<NodeInfo> result)
        {
            if (n is NodeImpl ni)
            {
                foreach (NodeInfo c in ni.childList())
                {
                    result.Add(c);
                    addDescendants(c, result);
                }
            }
        }

        /// <summary>Iterates over the children of this node.</summary>
        public virtual AxisIterator children() { return iterateAxis(AxisInfo.CHILD); }

        /// <summary>Iterates over the children of this node that satisfy the filter.</summary>
        public virtual AxisIterator children(NodePredicate filter) { return iterateAxis(AxisInfo.CHILD, filter); }

        // ---- attributes and namespaces ----

        public virtual AttributeMap attributes() { return EmptyAttributeMap.getInstance(); }
        public virtual string getAttributeValue(string uri, string local) { return null; }
        public virtual NamespaceMap getAllNamespaces() { return null; }
        public virtual NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer) { return Array.Empty<NamespaceBinding>(); }

        // ---- copying ----

        public abstract void copy(Receiver @out, int copyOptions, Location locationId);

        public virtual ActiveSource asActiveSource()
        {
            return new NodeSource(this);
        }

        public override string ToString() { return getDisplayName(); }

        /// <summary>A list of nodes delivered in order.</summary>
        internal sealed class NodeListIterator : AxisIterator, LookaheadIterator
        {
            private readonly IList<NodeInfo> list;
            private int index = 0;

            public NodeListIterator(IList<NodeInfo> list) { this.list = list; }
            public NodeInfo next() { return index < list.Count ? list[index++] : null; }
            public void close() { }
        }

        /// <summary>Facts about the tree as a whole, held by its root.</summary>
        internal sealed class LinkedTreeInfo : TreeInfo
        {
            private readonly NodeInfo root;
            private readonly Configuration config;
            private readonly long documentNumber;

            public LinkedTreeInfo(NodeInfo root, Configuration config, long documentNumber)
            {
                this.root = root;
                this.config = config;
                this.documentNumber = documentNumber;
            }

            public NodeInfo getRootNode() { return root; }
            public Configuration getConfiguration() { return config; }
            public long getDocumentNumber() { return documentNumber; }

            /// <summary>
            /// Finds the element with the given ID: one carrying xml:id, or an attribute marked as an
            /// ID when it was added. With getParent, the parent of the element is returned.
            /// </summary>
            public NodeInfo selectID(string id, bool getParent)
            {
                // Each call walks the whole tree, whereas Saxon looks the ID up in a table filled
                // while the tree is built. Here the attribute value is compared after trimming
                // whitespace, and the first matching element in document order wins.
                List<NodeInfo> all = new List<NodeInfo>();
                all.Add(root);
                addDescendants(root, all);
                foreach (NodeInfo n in all)
                {
                    if (n.getNodeKind() != Type.ELEMENT)
                    {
                        continue;
                    }
                    foreach (AttributeInfo att in n.attributes())
                    {
                        NodeName an = att.getNodeName();
                        bool isId = (an.getLocalPart() == "id" && an.getURI() == "http://www.w3.org/XML/1998/namespace")
                                    || (att.getProperties() & ReceiverOption.IS_ID) != 0;
                        if (isId && att.getValue().Trim() == id)
                        {
                            return getParent ? n.getParent() : n;
                        }
                    }
                }
                return null;
            }
        }
    }
}
