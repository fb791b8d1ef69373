// Plain stand-in for the core engine's Choose class: only the members that src/ uses.
using System.Collections.Generic;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for xsl:choose and if-then-else: a list of conditions and the matching actions.</summary>
    public class Choose : Instruction, ConditionalInstruction
    {
        public static readonly OperandRole CHOICE_ACTION =
            new OperandRole(OperandRole.IN_CHOICE_GROUP, OperandUsage.TRANSMISSION, SequenceType.ANY_SEQUENCE);

        private readonly Operand[] conditionOps;
        private readonly Operand[] actionOps;

        public Choose(Expression[] conditions, Expression[] actions)
        {
            conditionOps = new Operand[conditions.Length];
            actionOps = new Operand[actions.Length];
            for (int i = 0; i < conditions.Length; i++)
            {
                conditionOps[i] = new Operand(this, conditions[i], OperandRole.INSPECT);
            }
            for (int i = 0; i < actions.Length; i++)
            {
                actionOps[i] = new Operand(this, actions[i], CHOICE_ACTION);
            }
        }

        public int getNumberOfConditions()
        {
            return conditionOps.Length;
        }

        public Expression getCondition(int i)
        {
            return conditionOps[i].getChildExpression();
        }

        public Expression getAction(int i)
        {
            return actionOps[i].getChildExpression();
        }

        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand>();
            for (int i = 0; i < conditionOps.Length; i++)
            {
                list.Add(conditionOps[i]);
                list.Add(actionOps[i]);
            }
            return list;
        }

        public override string getExpressionName()
        {
            return "choose";
        }
    }
}
