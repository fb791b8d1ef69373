// Plain stand-in for the core engine's TEXTEmitter: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.serialize
{
    /// <summary>Writes only the text of the events it receives, without markup or escaping.</summary>
    public class TEXTEmitter : XMLEmitter
    {
        public TEXTEmitter() { }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            previousAtomic = false;
        }

        public override void endElement() { previousAtomic = false; }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            writer.write(chars);
            previousAtomic = false;
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties) { }
        public override void comment(UnicodeString chars, Location locationId, int properties) { }
    }
}
