// Plain stand-in for the core engine's Navigator helpers: only the members that src/ calls.
using System;
using Type = Saxon.Hej.type.Type;
using System.Collections;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;

namespace Saxon.Hej.tree.util
{
    /// <summary>
    /// Helpers that work on any node through the NodeInfo interface alone: paths, numbering,
    /// ancestor tests and simple axis iterators.
    /// </summary>
    public static class Navigator
    {
        /// <summary>True if the node satisfies the predicate (a null predicate accepts every node).</summary>
        public static bool matches(NodePredicate predicate, NodeInfo node)
        {
            return predicate == null || predicate.test(node);
        }

        /// <summary>A path from the root to the node, such as /a/b[2]/@c, for use in messages.</summary>
        public static string getPath(NodeInfo node)
        {
            if (node == null)
            {
                return "";
            }
            NodeInfo parent = node.getParent();
            string pre = parent == null ? "" : getPath(parent);
            if (pre == "/")
            {
                pre = "";
            }
            switch (node.getNodeKind())
            {
                case Type.DOCUMENT:
                    return "/";
                case Type.ELEMENT:
                    if (parent == null)
                    {
                        return node.getDisplayName();
                    }
                    return pre + "/" + node.getDisplayName() + "[" + getNumberSimple(node, null) + "]";
                case Type.ATTRIBUTE:
                    return pre + "/@" + node.getDisplayName();
                case Type.TEXT:
                    return pre + "/text()[" + getNumberSimple(node, null) + "]";
                case Type.COMMENT:
                    return pre + "/comment()[" + getNumberSimple(node, null) + "]";
                case Type.PROCESSING_INSTRUCTION:
                    return pre + "/processing-instruction()[" + getNumberSimple(node, null) + "]";
                case Type.NAMESPACE:
                    return pre + "/namespace::" + (node.getLocalPart().Length == 0 ? "*[Q{http://www.w3.org/2005/xpath-functions}local-name()=\"\"]" : node.getLocalPart());
                default:
                    return pre + "/?";
            }
        }

        /// <summary>
        /// The position of the node among its siblings of the same kind and name (1-based).
        /// </summary>
        public static int getNumberSimple(NodeInfo node, XPathContext context)
        {
            // The context argument is not used. In Saxon it only lets earlier results be
            // remembered between calls, so the number is the same, though each call here counts
            // the siblings afresh.
            NodeInfo parent = node.getParent();
            if (parent == null)
            {
                return 1;
            }
            int count = 0;
            AxisIterator kids = parent.iterateAxis(AxisInfo.CHILD);
            NodeInfo n;
            while ((n = kids.next()) != null)
            {
                if (n.getNodeKind() == node.getNodeKind() && n.getLocalPart() == node.getLocalPart() && n.getURI() == node.getURI())
                {
                    count++;
                }
                if (n.Equals(node))
                {
                    return count;
                }
            }
            return count == 0 ? 1 : count;
        }

        /// <summary>True if a is d, or an ancestor of d.</summary>
        public static bool isAncestorOrSelf(NodeInfo a, NodeInfo d)
        {
            for (NodeInfo n = d; n != null; n = n.getParent())
            {
                if (n.Equals(a))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The base URI of a node: its xml:base attribute resolved against the parent's base URI.</summary>
        public static string getBaseURI(NodeInfo node)
        {
            string xmlBase = node.getNodeKind() == Type.ELEMENT
                ? node.getAttributeValue("http://www.w3.org/XML/1998/namespace", "base")
                : null;
            NodeInfo parent = node.getParent();
            string parentBase = parent == null ? node.getSystemId() : parent.getBaseURI();
            if (xmlBase == null)
            {
                return parentBase;
            }
            try
            {
                return parentBase == null ? xmlBase : new Uri(new Uri(parentBase), xmlBase).ToString();
            }
            catch (UriFormatException)
            {
                return xmlBase;
            }
        }

        /// <summary>An iterator over the node if it satisfies the test, else over nothing.</summary>
        public static AxisIterator filteredSingleton(NodeInfo node, NodePredicate nodeTest)
        {
            if (node != null && matches(nodeTest, node))
            {
                return SingleNodeIterator.makeIterator(node);
            }
            return EmptyIterator.ofNodes();
        }

        /// <summary>Copies a node to a receiver, working through its children.</summary>
        public static void copy(NodeInfo node, Receiver @out, int copyOptions, Location locationId)
        {
            Location loc = locationId ?? node;
            switch (node.getNodeKind())
            {
                case Type.DOCUMENT:
                    @out.startDocument(ReceiverOption.NONE);
                    copyChildren(node, @out, copyOptions, loc);
                    @out.endDocument();
                    break;
                case Type.ELEMENT:
                    bool typed = (copyOptions & CopyOptions.TYPE_ANNOTATIONS) != 0;
                    // All in-scope namespaces of the node are passed on whatever copyOptions says
                    // about namespaces, unlike Saxon, which honours the namespace copy options.
                    // TYPE_ANNOTATIONS is the only option read here.
                    @out.startElement(NameOfNode.makeName(node), typed ? node.getSchemaType() : Untyped.getInstance(),
                                      node.attributes(), node.getAllNamespaces(), loc, ReceiverOption.NONE);
                    copyChildren(node, @out, copyOptions, loc);
                    @out.endElement();
                    break;
                case Type.TEXT:
                    @out.characters(node.getUnicodeStringValue(), loc, ReceiverOption.NONE);
                    break;
                case Type.COMMENT:
                    @out.comment(node.getUnicodeStringValue(), loc, ReceiverOption.NONE);
                    break;
                case Type.PROCESSING_INSTRUCTION:
                    @out.processingInstruction(node.getLocalPart(), node.getUnicodeStringValue(), loc, ReceiverOption.NONE);
                    break;
                default:
                    throw new InvalidOperationException("An attribute or namespace node cannot be copied to a receiver on its own");
            }
        }

        private static void copyChildren(NodeInfo node, Receiver @out, int copyOptions, Location loc)
        {
            AxisIterator kids = node.iterateAxis(AxisInfo.CHILD);
            NodeInfo child;
            while ((child = kids.next()) != null)
            {
                child.copy(@out, copyOptions, loc);
            }
        }

        /// <summary>Filters the nodes of another axis iterator by a node test.</summary>
        public class AxisFilter : AxisIterator
        {
            private readonly AxisIterator @base;
            private readonly NodePredicate nodeTest;

            public AxisFilter(AxisIterator @base, NodePredicate testNode)
            {
                this.@base = @base;
                nodeTest = testNode;
            }

            public NodeInfo next()
            {
                NodeInfo n;
                while ((n = @base.next()) != null)
                {
                    if (matches(nodeTest, n))
                    {
                        return n;
                    }
                }
                return null;
            }

            public void close() { @base.close(); }
        }

        /// <summary>Delivers the ancestors of a node, nearest first, optionally starting with the node itself.</summary>
        public class AncestorEnumeration : AxisIterator
        {
            private NodeInfo current;
            private bool includeSelf;

            public AncestorEnumeration(NodeInfo start, bool includeSelf)
            {
                current = start;
                this.includeSelf = includeSelf;
            }

            public NodeInfo next()
            {
                if (includeSelf)
                {
                    includeSelf = false;
                    return current;
                }
                current = current == null ? null : current.getParent();
                return current;
            }

            public void close() { }
        }

        /// <summary>The children of a node (optionally only those satisfying a test) as an enumerable.</summary>
        public class ChildrenAsIterable : IEnumerable<NodeInfo>
        {
            private readonly NodeInfo parent;
            private readonly NodePredicate filter;

            public ChildrenAsIterable(NodeInfo parent) : this(parent, null) { }

            public ChildrenAsIterable(NodeInfo parent, NodePredicate filter)
            {
                this.parent = parent;
                this.filter = filter;
            }

            public IEnumerator<NodeInfo> GetEnumerator()
            {
                AxisIterator kids = filter == null ? parent.iterateAxis(AxisInfo.CHILD) : parent.iterateAxis(AxisInfo.CHILD, filter);
                NodeInfo n;
                while ((n = kids.next()) != null)
                {
                    yield return n;
                }
            }

            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }
    }
}
