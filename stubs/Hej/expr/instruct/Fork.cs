// Plain stand-in for the core engine's Fork class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for xsl:fork: branches evaluated against the same input.</summary>
    public class Fork : Instruction
    {
        private readonly Operand[] operanda;

        public override IEnumerable<Operand> operands()
        {
            return operanda;
        }

        public override string getExpressionName()
        {
            return "fork";
        }
    }
}
