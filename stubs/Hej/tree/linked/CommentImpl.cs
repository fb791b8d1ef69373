// Plain stand-in for the core engine's linked-tree comment and processing-instruction nodes (used by the tree builder).
using Saxon.Hej.@event;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.tree.linked
{
    /// <summary>A comment node (kind COMMENT) or processing instruction (kind PROCESSING_INSTRUCTION) of a linked tree.</summary>
    public class CommentImpl : NodeImpl
    {
        private readonly UnicodeString content;
        private readonly string target;

        /// <summary>A comment.</summary>
        public CommentImpl(UnicodeString content) : this(null, content) { }

        /// <summary>A processing instruction with the given target, or a comment if target is null.</summary>
        public CommentImpl(string target, UnicodeString content)
        {
            this.target = target;
            this.content = content;
        }

        public override int getNodeKind() { return target == null ? Type.COMMENT : Type.PROCESSING_INSTRUCTION; }
        public override string getLocalPart() { return target ?? ""; }
        public override string getDisplayName() { return target ?? ""; }
        public override int getFingerprint() { return -1; }
        public override UnicodeString getUnicodeStringValue() { return content; }

        public override void copy(Receiver @out, int copyOptions, Location locationId)
        {
            if (target == null)
            {
                @out.comment(content, locationId ?? this, ReceiverOption.NONE);
            }
            else
            {
                @out.processingInstruction(target, content, locationId ?? this, ReceiverOption.NONE);
            }
        }
    }
}
