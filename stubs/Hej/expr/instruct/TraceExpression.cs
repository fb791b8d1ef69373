// Plain stand-in for the core engine's TraceExpression class: only the members that src/ uses.
namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a wrapper that notifies a trace listener around the evaluation of an expression.</summary>
    public class TraceExpression : TracerInstruction
    {
        public TraceExpression(Expression child) : base(child)
        {
        }

        public override string getExpressionName()
        {
            return "trace";
        }
    }
}
