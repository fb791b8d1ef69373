// Plain stand-in for the core engine's SequenceWriter: only the members that src/ calls or overrides.
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// Turns a stream of events into a sequence of items, each passed to <see cref="write"/>:
    /// items appended are written as they are; nodes sent as events are first built as trees
    /// (parentless text, comment and PI nodes become orphans).
    /// </summary>
    public abstract class SequenceWriter : SequenceReceiver
    {
        private Builder builder = null;
        private int level = 0;

        public SequenceWriter(PipelineConfiguration pipe) : base(pipe) { }

        /// <summary>Receives each item of the sequence.</summary>
        public abstract void write(Item item);

        public override void startDocument(int properties)
        {
            if (builder == null)
            {
                createTree(true);
            }
            if (level++ == 0)
            {
                builder.startDocument(properties);
            }
        }

        public override void endDocument()
        {
            if (--level == 0)
            {
                builder.endDocument();
                builder.close();
                NodeInfo doc = builder.getCurrentRoot();
                append(doc, Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.ALL_NAMESPACES);
                builder = null;
                systemId = null;
            }
            previousAtomic = false;
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            if (builder == null)
            {
                createTree(false);
            }
            builder.startElement(elemName, type, attributes, namespaces, location, properties);
            level++;
            previousAtomic = false;
        }

        public override void endElement()
        {
            builder.endElement();
            if (--level == 0)
            {
                builder.close();
                NodeInfo element = builder.getCurrentRoot();
                append(element, Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.ALL_NAMESPACES);
                builder = null;
                systemId = null;
            }
            previousAtomic = false;
        }

        public override void characters(UnicodeString s, Location locationId, int properties)
        {
            if (level == 0)
            {
                Orphan o = new Orphan(getConfiguration());
                o.setNodeKind(Type.TEXT);
                o.setStringValue(s);
                write(o);
            }
            else if (s.ToString().Length > 0)
            {
                builder.characters(s, locationId, properties);
            }
            previousAtomic = false;
        }

        public override void comment(UnicodeString comment, Location locationId, int properties)
        {
            if (level == 0)
            {
                Orphan o = new Orphan(getConfiguration());
                o.setNodeKind(Type.COMMENT);
                o.setStringValue(comment);
                write(o);
            }
            else
            {
                builder.comment(comment, locationId, properties);
            }
            previousAtomic = false;
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            if (level == 0)
            {
                Orphan o = new Orphan(getConfiguration());
                o.setNodeName(new NoNamespaceName(target));
                o.setNodeKind(Type.PROCESSING_INSTRUCTION);
                o.setStringValue(data);
                write(o);
            }
            else
            {
                builder.processingInstruction(target, data, locationId, properties);
            }
            previousAtomic = false;
        }

        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            if (item != null)
            {
                if (level == 0)
                {
                    write(item);
                    previousAtomic = false;
                }
                else
                {
                    builder.append(item, locationId, copyNamespaces);
                }
            }
        }

        public override void close()
        {
            previousAtomic = false;
            if (builder != null)
            {
                builder.close();
            }
        }

        public override bool usesTypeAnnotations() { return true; }

        private void createTree(bool isDocument)
        {
            // This stub always builds a linked tree, whereas Saxon's SequenceWriter builds with
            // the tree model chosen for it (the tiny tree unless set otherwise), so the node
            // classes written differ.
            builder = new LinkedTreeBuilder(getPipelineConfiguration());
            builder.setSystemId(getSystemId());
            builder.open();
        }
    }
}
