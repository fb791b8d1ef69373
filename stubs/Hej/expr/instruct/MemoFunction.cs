// Plain stand-in for the core engine's MemoFunction class: only the members that src/ uses.

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a user function whose results are remembered for each set of arguments.</summary>
    public class MemoFunction : UserFunction
    {
        public override bool isMemoFunction()
        {
            return true;
        }
    }
}
