// Plain stand-in for the core engine's linked-tree DocumentImpl: only the members that src/ calls.
using Type = Saxon.Hej.type.Type;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;

namespace Saxon.Hej.tree.linked
{
    /// <summary>The document node at the root of a linked tree.</summary>
    public class DocumentImpl : NodeImpl
    {
        private string systemId;
        private string baseURI;

        public DocumentImpl() { }

        public override int getNodeKind() { return Type.DOCUMENT; }

        public override string getSystemId() { return systemId; }
        public override void setSystemId(string uri) { systemId = uri; }
        public virtual void setBaseURI(string uri) { baseURI = uri; }
        public override string getBaseURI() { return baseURI ?? systemId; }

        public override UnicodeString getUnicodeStringValue()
        {
            return StringView.of(ElementImpl.collectText(this, new System.Text.StringBuilder()).ToString());
        }

        public override void copy(Receiver @out, int copyOptions, Location locationId)
        {
            // In this stub the start-document properties are always NONE, whatever copyOptions
            // holds; the engine's DocumentImpl derives them from the copy options.
            @out.startDocument(ReceiverOption.NONE);
            foreach (NodeInfo child in childList())
            {
                child.copy(@out, copyOptions, locationId);
            }
            @out.endDocument();
        }
    }
}
