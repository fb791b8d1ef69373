using Saxon.Hej.om;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Api
{
    /// <summary>
    /// A value of the XDM data model: a sequence of items. It wraps the engine's sequence, held
    /// in memory (grounded) in the field value.
    /// </summary>
    public class XdmValue
    {
        /// <summary>The engine's sequence that this value wraps.</summary>
        public GroundedValue value;

        public XdmValue(GroundedValue value)
        {
            this.value = value;
        }

        /// <summary>
        /// Wrap a sequence of the engine: a node gives an XdmNode, an atomic value an
        /// XdmAtomicValue, anything else an XdmValue; null gives null.
        /// </summary>
        public static XdmValue Wrap(Sequence value)
        {
            if (value == null)
            {
                return null;
            }
            if (value is NodeInfo node)
            {
                return new XdmNode(node);
            }
            if (value is AtomicValue atomic)
            {
                return new XdmAtomicValue(atomic);
            }
            return new XdmValue(value as GroundedValue ?? value.materialize());
        }

        /// <summary>The engine's sequence that this value wraps.</summary>
        public GroundedValue Unwrap()
        {
            return value;
        }
    }
}
