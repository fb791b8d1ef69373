// Plain stand-in for the core engine's linked-tree TextImpl: only the members that src/ calls.
using Saxon.Hej.@event;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.tree.linked
{
    /// <summary>A text node of a linked tree.</summary>
    public class TextImpl : NodeImpl
    {
        private UnicodeString content;

        public TextImpl(UnicodeString content)
        {
            this.content = content;
        }

        public override int getNodeKind() { return Type.TEXT; }
        public override UnicodeString getUnicodeStringValue() { return content; }

        public override void copy(Receiver @out, int copyOptions, Location locationId)
        {
            @out.characters(content, locationId ?? this, ReceiverOption.NONE);
        }
    }
}
