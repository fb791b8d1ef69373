// Plain stand-in for the core engine's Emitter: only the members that src/ calls.
using Saxon.Ejava.util;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;

namespace Saxon.Hej.serialize
{
    /// <summary>
    /// The last stage of a serialization pipeline: writes the events it receives as characters to
    /// a <see cref="UnicodeWriter"/>, following the output properties.
    /// </summary>
    public abstract class Emitter : SequenceReceiver
    {
        protected UnicodeWriter writer;
        protected Properties outputProperties = new Properties();
        protected bool mustClose = false;

        protected Emitter() : base(null) { }

        public virtual void setUnicodeWriter(UnicodeWriter unicodeWriter) { writer = unicodeWriter; }
        public virtual void setMustClose(bool mustClose) { this.mustClose = mustClose; }

        public virtual void setOutputProperties(Properties details) { outputProperties = details ?? new Properties(); }

        /// <summary>Nodes appended are written as their events; atomic values as text, a space apart.</summary>
        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            if (item is NodeInfo node)
            {
                node.copy(this, CopyOptions.ALL_NAMESPACES, locationId);
                previousAtomic = false;
            }
            else if (item is Saxon.Hej.value.AtomicValue)
            {
                if (previousAtomic)
                {
                    characters(StringView.of(" "), locationId, ReceiverOption.NONE);
                }
                characters(item.getUnicodeStringValue(), locationId, ReceiverOption.NONE);
                previousAtomic = true;
            }
            else if (item != null)
            {
                throw new Saxon.Hej.trans.XPathException("Cannot serialize a function item, map or array with this output method", "SENR0001");
            }
        }

        public override void close()
        {
            if (writer != null)
            {
                writer.flush();
                if (mustClose)
                {
                    writer.close();
                }
            }
        }

        public override bool usesTypeAnnotations() { return false; }
    }
}
