// Plain stand-in for the core engine's ForEachGroup class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for xsl:for-each-group: the population, the grouping key, the action and the algorithm.</summary>
    public class ForEachGroup : Instruction
    {
        public const byte GROUP_BY = 0;
        public const byte GROUP_ADJACENT = 1;
        public const byte GROUP_STARTING = 2;
        public const byte GROUP_ENDING = 3;

        private readonly Operand selectOp;
        private readonly Operand actionOp;
        private readonly Operand keyOp;
        private readonly byte algorithm;

        public ForEachGroup(Expression select, Expression action, byte algorithm, Expression key)
        {
            selectOp = new Operand(this, select, OperandRole.FOCUS_CONTROLLING_SELECT);
            actionOp = new Operand(this, action, OperandRole.FOCUS_CONTROLLED_ACTION);
            keyOp = new Operand(this, key, OperandRole.FOCUS_CONTROLLED_ACTION);
            this.algorithm = algorithm;
        }

        public Expression getSelectExpression()
        {
            return selectOp.getChildExpression();
        }

        public Expression getActionExpression()
        {
            return actionOp.getChildExpression();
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
