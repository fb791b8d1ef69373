// Plain stand-in for the core engine's SequenceNormalizerWithSpaceSeparator: only the members that src/ calls.
using System;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// Wraps the raw result sequence in a single document: adjacent atomic values are written as
    /// text separated by single spaces, and document nodes contribute their children.
    /// </summary>
    public class SequenceNormalizerWithSpaceSeparator : ProxyReceiver
    {
        private int level = 0;
        private bool prevAtomic = false;

        public SequenceNormalizerWithSpaceSeparator(Receiver next) : base(next) { }

        public override void open()
        {
            level = 0;
            prevAtomic = false;
            nextReceiver.open();
            nextReceiver.startDocument(ReceiverOption.NONE);
        }

        public override void startDocument(int properties) { level++; prevAtomic = false; }
        public override void endDocument() { level--; prevAtomic = false; }

        public override void startElement(Saxon.Hej.om.NodeName elemName, Saxon.Hej.type.SchemaType type, AttributeMap attributes,
                                          NamespaceMap namespaces, Location location, int properties)
        {
            level++;
            prevAtomic = false;
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            level--;
            prevAtomic = false;
            base.endElement();
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            prevAtomic = false;
            base.characters(chars, locationId, properties);
        }

        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            if (item is NodeInfo node)
            {
                if (node.getNodeKind() == Type.DOCUMENT)
                {
                    AxisIterator kids = node.iterateAxis(AxisInfo.CHILD);
                    NodeInfo child;
                    while ((child = kids.next()) != null)
                    {
                        child.copy(this, CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, locationId);
                    }
                }
                else
                {
                    node.copy(this, CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, locationId);
                }
                prevAtomic = false;
            }
            else if (item is Saxon.Hej.value.AtomicValue)
            {
                if (prevAtomic)
                {
                    nextReceiver.characters(StringView.of(" "), locationId, ReceiverOption.NONE);
                }
                nextReceiver.characters(item.getUnicodeStringValue(), locationId, ReceiverOption.NONE);
                prevAtomic = true;
            }
            else if (item != null)
            {
                // Arrays also reach this branch and throw in this stub, whereas Saxon's sequence
                // normalization flattens an array into its members and raises a serialization
                // error only for maps and function items.
                throw new NotSupportedException("SequenceNormalizer: a function item, map or array cannot be serialized as XML by this stand-in");
            }
        }

        public override void close()
        {
            nextReceiver.endDocument();
            nextReceiver.close();
        }
    }
}
