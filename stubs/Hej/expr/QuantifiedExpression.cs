// Plain stand-in for the core engine's QuantifiedExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a quantified expression: operator Token.SOME or Token.EVERY.</summary>
    public class QuantifiedExpression : Assignation
    {
        private int @operator;

        public int getOperator()
        {
            return @operator;
        }

        public override string getExpressionName()
        {
            return Token.tokens[@operator];
        }
    }
}
