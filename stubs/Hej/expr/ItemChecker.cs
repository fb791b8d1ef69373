// Plain stand-in for the core engine's ItemChecker class: only the members that src/ uses.
using Saxon.Hej.expr.parser;
using Saxon.Hej.type;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a check that each item of the operand is of a required item type.</summary>
    public class ItemChecker : UnaryExpression
    {
        private readonly ItemType requiredItemType;
        private readonly RoleDiagnostic role;

        public ItemChecker(Expression sequence, ItemType itemType, RoleDiagnostic role) : base(sequence)
        {
            requiredItemType = itemType;
            this.role = role;
        }

        public ItemType getRequiredType()
        {
            return requiredItemType;
        }

        public override string getExpressionName()
        {
            return "treat";
        }
    }
}
