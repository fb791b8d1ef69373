// Plain stand-in for the core engine's CardinalityChecker class: only the members that src/ uses.
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a check that the operand has a required cardinality.</summary>
    public class CardinalityChecker : UnaryExpression
    {
        private readonly int requiredCardinality;
        private readonly RoleDiagnostic role;

        private CardinalityChecker(Expression sequence, int cardinality, RoleDiagnostic role) : base(sequence)
        {
            requiredCardinality = cardinality;
            this.role = role;
        }

        public static Expression makeCardinalityChecker(Expression sequence, int cardinality, RoleDiagnostic role)
        {
            CardinalityChecker c = new CardinalityChecker(sequence, cardinality, role);
            ExpressionTool.copyLocationInfo(sequence, c);
            return c;
        }

        public int getRequiredCardinality()
        {
            return requiredCardinality;
        }

        protected internal override int computeCardinality()
        {
            return requiredCardinality;
        }

        public override string getExpressionName()
        {
            return "checkCardinality";
        }
    }
}
