// Plain stand-in for the core engine's linked-tree ElementImpl: only the members that src/ calls or overrides.
using System;
using Type = Saxon.Hej.type.Type;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.tree.linked
{
    /// <summary>
    /// An element node of a linked tree: keeps its name, type annotation, attributes, in-scope
    /// namespaces, children and the place in the source where it started.
    /// </summary>
    public class ElementImpl : NodeImpl, NamespaceResolver
    {
        private NodeName nodeName;
        private SchemaType type = Untyped.getInstance();
        private AttributeMap attributeMap = EmptyAttributeMap.getInstance();
        private NamespaceMap namespaceMap = NamespaceMap.emptyMap();
        private string systemId;
        private int lineNumber = -1;
        private int columnNumber = -1;
        private List<NodeInfo> attNodes;

        public ElementImpl() { }

        /// <summary>Sets the name, type, attributes, parent and sequence number of a new element.</summary>
        public virtual void initialise(NodeName elemName, SchemaType elementType, AttributeMap atts, NodeInfo parent, int sequenceNumber)
        {
            nodeName = elemName;
            type = elementType ?? Untyped.getInstance();
            attributeMap = atts ?? EmptyAttributeMap.getInstance();
            parentNode = parent;
            this.sequenceNumber = sequenceNumber;
            attNodes = null;
        }

        /// <summary>Records where in the source the element started.</summary>
        public virtual void setLocation(string systemId, int line, int column)
        {
            this.systemId = systemId;
            lineNumber = line;
            columnNumber = column;
        }

        public virtual void setNamespaceMap(NamespaceMap map) { namespaceMap = map ?? NamespaceMap.emptyMap(); }
        public override NamespaceMap getAllNamespaces() { return namespaceMap; }

        /// <summary>Gets the URI bound to a prefix in the in-scope namespaces (the default namespace for "" if useDefault).</summary>
        public virtual string getURIForPrefix(string prefix, bool useDefault)
        {
            return namespaceMap.getURIForPrefix(prefix, useDefault);
        }

        /// <summary>The prefixes of the in-scope namespaces.</summary>
        public virtual IEnumerator<string> iteratePrefixes()
        {
            return namespaceMap.iteratePrefixes();
        }

        public override int getNodeKind() { return Type.ELEMENT; }
        public override NodeName getNodeName() { return nodeName; }
        public override SchemaType getSchemaType() { return type; }

        public override AttributeMap attributes() { return attributeMap; }

        public override string getAttributeValue(string uri, string local)
        {
            foreach (AttributeInfo att in attributeMap)
            {
                NodeName n = att.getNodeName();
                if (n.getLocalPart() == local && n.getURI() == uri)
                {
                    return att.getValue();
                }
            }
            return null;
        }

        protected internal override IList<NodeInfo> attributeNodes()
        {
            if (attNodes == null)
            {
                attNodes = new List<NodeInfo>();
                int i = 0;
                foreach (AttributeInfo att in attributeMap)
                {
                    attNodes.Add(new AttributeImpl(this, att, i++));
                }
            }
            return attNodes;
        }

        protected internal override IList<NodeInfo> namespaceNodes()
        {
            List<NodeInfo> list = new List<NodeInfo>();
            int i = 0;
            list.Add(new NamespaceNode(this, NamespaceBinding.XML, i++));
            foreach (NamespaceBinding nb in namespaceMap)
            {
                if (nb.getPrefix() != "xml")
                {
                    list.Add(new NamespaceNode(this, nb, i++));
                }
            }
            return list;
        }

        public override NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer)
        {
            NamespaceMap parentMap = getParent() is ElementImpl pe ? pe.getAllNamespaces() : NamespaceMap.emptyMap();
            List<NamespaceBinding> declared = new List<NamespaceBinding>();
            foreach (NamespaceBinding nb in namespaceMap)
            {
                if (parentMap.getURI(nb.getPrefix()) != nb.getURI())
                {
                    declared.Add(nb);
                }
            }
            foreach (NamespaceBinding nb in parentMap)
            {
                if (nb.getPrefix().Length == 0 && namespaceMap.getURI("") == null)
                {
                    declared.Add(NamespaceBinding.DEFAULT_UNDECLARATION);
                }
            }
            return declared.ToArray();
        }

        public override UnicodeString getUnicodeStringValue()
        {
            return StringView.of(collectText(this, new System.Text.StringBuilder()).ToString());
        }

        internal static System.Text.StringBuilder collectText(NodeImpl node, System.Text.StringBuilder sb)
        {
            foreach (NodeInfo child in node.childList())
            {
                int kind = child.getNodeKind();
                if (kind == Type.TEXT)
                {
                    sb.Append(child.getStringValue());
                }
                else if (kind == Type.ELEMENT && child is NodeImpl ni)
                {
                    collectText(ni, sb);
                }
            }
            return sb;
        }

        public override string getSystemId()
        {
            if (systemId != null)
            {
                return systemId;
            }
            return base.getSystemId();
        }

        public override void setSystemId(string uri) { systemId = uri; }

        /// <summary>The base URI: xml:base resolved against the parent's base URI, else the system id.</summary>
        public override string getBaseURI()
        {
            string xmlBase = getAttributeValue("http://www.w3.org/XML/1998/namespace", "base");
            NodeInfo p = getParent();
            string parentBase = p == null ? getSystemId() : p.getBaseURI();
            if (p != null && systemId != null && p.getSystemId() != systemId)
            {
                parentBase = systemId;
            }
            if (xmlBase == null)
            {
                return parentBase;
            }
            try
            {
                if (parentBase == null)
                {
                    return xmlBase;
                }
                return new Uri(new Uri(parentBase), xmlBase).ToString();
            }
            catch (UriFormatException)
            {
                return xmlBase;
            }
        }

        public override int getLineNumber() { return lineNumber; }
        public override int getColumnNumber() { return columnNumber; }

        /// <summary>
        /// Copies the element and its subtree to a receiver. Each copied element is first shown to
        /// the pipeline's copy informee, which may supply the location to report.
        /// </summary>
        public override void copy(Receiver @out, int copyOptions, Location locationId)
        {
            Location loc = locationId;
            Func<NodeInfo, object> informee = @out.getPipelineConfiguration() == null ? null : @out.getPipelineConfiguration().getCopyInformee();
            if (informee != null)
            {
                object o = informee(this);
                if (o is Location l)
                {
                    loc = l;
                }
            }
            bool typed = (copyOptions & CopyOptions.TYPE_ANNOTATIONS) != 0;
            // In this stub the full in-scope namespace map always goes to the receiver, whatever
            // copyOptions says about namespaces; the engine's ElementImpl chooses which namespaces
            // to copy from the copy options.
            @out.startElement(nodeName, typed ? type : Untyped.getInstance(), attributeMap, namespaceMap, loc ?? this, ReceiverOption.NONE);
            foreach (NodeInfo child in childList())
            {
                child.copy(@out, copyOptions, loc);
            }
            @out.endElement();
        }
    }
}
