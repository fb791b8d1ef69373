// Plain stand-in for the core engine's StackFrame class: only the members that src/ uses.
using Saxon.Hej.expr.instruct;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the local variable slots of a function or template call.</summary>
    public class StackFrame
    {
        public static readonly StackFrame EMPTY = new StackFrame(null, new Sequence[0]);

        private readonly SlotManager map;
        private readonly Sequence[] slots;

        public StackFrame(SlotManager map, Sequence[] slots)
        {
            this.map = map;
            this.slots = slots;
        }

        public SlotManager getStackFrameMap()
        {
            return map;
        }

        public Sequence[] getStackFrameValues()
        {
            return slots;
        }
    }
}
