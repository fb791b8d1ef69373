// Plain stand-in for the core engine's ForEachGroup class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for xsl:for-each-group: the population, the grouping key, the action and the algorithm.</summary>
    public class ForEachGroup : Instruction
    {

        private readonly Operand selectOp;
        private readonly Operand actionOp;
        private readonly Operand keyOp;

        public Expression getSelectExpression()
        {
            return selectOp.getChildExpression();
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(selectOp, actionOp, keyOp);
        }

        public override string getExpressionName()
        {
            return "forEachGroup";
        }
    }
}
