// Plain stand-in for the core engine's TailCallReturner interface: only the members that src/ uses.
using Saxon.Hej.@event;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for an expression that can return a tail call instead of finishing its work.
    /// By default it does all its work (process) and leaves no tail call.</summary>
    public interface TailCallReturner
    {
        TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            ((Expression)this).process(output, context);
            return null;
        }
    }
}
