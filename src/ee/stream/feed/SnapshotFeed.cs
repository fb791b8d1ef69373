using System.Collections.Generic;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// Takes a snapshot of each streamed node it is given, as fn:snapshot() does: the node is copied
    /// with its whole subtree, together with copies of its ancestors (with their attributes and
    /// namespaces, but without their other children), and the copy of the node is sent on.
    /// </summary>
    public class SnapshotFeed : ItemFeed
    {
        /// <summary>The snapshots under construction, innermost last (selected nodes may nest).</summary>
        private readonly Stack<Pending> pending = new Stack<Pending>();

        private sealed class Pending
        {
            internal TinyBuilder builder;
            internal List<FleetingParentNode> ancestors;
        }

        public SnapshotFeed(ItemFeed result, XPathContext context) : base(result, context)
        {
        }

        /// <summary>A trigger handing the nodes selected by the pattern to a new snapshot feed.</summary>
        public static Watch getWatch(ItemFeed result, Pattern selection, WatchManager watchManager, XPathContext context)
        {
            Trigger trigger = new Trigger(selection, new SnapshotFeed(result, context), context);
            trigger.setPipelineConfiguration(watchManager.getPipelineConfiguration());
            return trigger;
        }

        /// <summary>Starts a tree holding copies of the ancestors of the node, outermost first.</summary>
        private Pending startCopy(FleetingNode node)
        {
            Pending p = new Pending();
            p.ancestors = new List<FleetingParentNode>();
            for (NodeInfo a = node.getParent(); a != null; a = a.getParent())
            {
                p.ancestors.Insert(0, (FleetingParentNode)a);
            }
            p.builder = new TinyBuilder(getPipelineConfiguration());
            p.builder.open();
            foreach (FleetingParentNode a in p.ancestors)
            {
                a.notify(p.builder);
            }
            return p;
        }

        /// <summary>Ends the ancestor copies and returns the element that was innermost.</summary>
        private NodeInfo finishCopy(Pending p)
        {
            for (int i = p.ancestors.Count - 1; i >= 0; i--)
            {
                if (p.ancestors[i] is FleetingDocumentNode)
                {
                    p.builder.endDocument();
                }
                else
                {
                    p.builder.endElement();
                }
            }
            p.builder.close();
            NodeInfo copy = p.builder.getCurrentRoot();
            // Every copied ancestor has exactly one element child: the next ancestor, or the node.
            for (int i = 1; i < p.ancestors.Count; i++)
            {
                copy = copy.iterateAxis(AxisInfo.CHILD, NodeKindTest.ELEMENT).next();
            }
            return copy;
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            Pending p = startCopy(node);
            pending.Push(p);
            return p.builder;
        }

        public override void endSelectedParentNode(Location locationId)
        {
            Pending p = pending.Pop();
            NodeInfo parentCopy = finishCopy(p);
            getNextOutputter().append(p.ancestors.Count == 0
                ? parentCopy
                : parentCopy.iterateAxis(AxisInfo.CHILD, NodeKindTest.ELEMENT).next());
        }

        /// <summary>
        /// A streamed attribute, text, comment or processing-instruction node is copied under copies of
        /// its ancestors; any other item is passed on unchanged.
        /// </summary>
        public override void append(Item item)
        {
            if (!(item is FleetingNode) || ((FleetingNode)item).getParent() == null)
            {
                getNextOutputter().append(item);
                return;
            }
            FleetingNode node = (FleetingNode)item;
            Pending p = startCopy(node);
            int kind = node.getNodeKind();
            switch (kind)
            {
                case Type.TEXT:
                    p.builder.characters(node.getUnicodeStringValue(), Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.NONE);
                    break;
                case Type.COMMENT:
                    p.builder.comment(node.getUnicodeStringValue(), Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.NONE);
                    break;
                case Type.PROCESSING_INSTRUCTION:
                    p.builder.processingInstruction(node.getLocalPart(), node.getUnicodeStringValue(), Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.NONE);
                    break;
                default:
                    // Attributes are copied with their parent element already.
                    break;
            }
            NodeInfo parentCopy = finishCopy(p);
            NodeInfo copy;
            if (kind == Type.ATTRIBUTE)
            {
                copy = parentCopy.iterateAxis(AxisInfo.ATTRIBUTE,
                    new NameTest(Type.ATTRIBUTE, node.getURI(), node.getLocalPart(), getConfiguration().getNamePool())).next();
            }
            else
            {
                copy = parentCopy.iterateAxis(AxisInfo.CHILD).next();
            }
            getNextOutputter().append(copy);
        }
    }
}
