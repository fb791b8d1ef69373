// Plain stand-in for the core engine's ConsumingOperand class: only the members that src/ uses.

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a wrapper that stands for an operand consumed in streamed evaluation.</summary>
    public class ConsumingOperand : UnaryExpression
    {
        public ConsumingOperand(Expression subExpression) : base(subExpression)
        {
        }
    }
}
