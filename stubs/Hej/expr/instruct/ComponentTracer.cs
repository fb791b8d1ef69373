// Plain stand-in for the core engine's ComponentTracer class: only the members that src/ uses.
namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a wrapper that notifies a trace listener around the body of a component.</summary>
    public class ComponentTracer : TracerInstruction
    {
        public ComponentTracer(Expression child) : base(child)
        {
        }

        public override string getExpressionName()
        {
            return "componentTracer";
        }
    }
}
