// Plain stand-in for the core engine's ConditionalBlock class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a sequence constructor that contains xsl:on-empty or xsl:on-non-empty parts.</summary>
    public class ConditionalBlock : Instruction
    {
        private readonly Operand[] operanda;

        public Expression getChildExpression(int n)
        {
            return operanda[n].getChildExpression();
        }

        public int size()
        {
            return operanda.Length;
        }

        public override IEnumerable<Operand> operands()
        {
            return operanda;
        }

        public override string getExpressionName()
        {
            return "condSeq";
        }
    }
}
