// Plain stand-in for the core engine's TailCall interface: only the members that src/ uses.

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a tail call still to be made: processing it may leave a further tail call.</summary>
    public interface TailCall
    {
        TailCall processLeavingTail();
    }
}
