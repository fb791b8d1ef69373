// Plain stand-in for the core engine's ValueOf class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for xsl:value-of and text node constructors.</summary>
    public class ValueOf : Instruction
    {
        private readonly Operand selectOp;
        private readonly bool disableEscaping;
        private readonly bool noNodeIfEmpty;

        public ValueOf(Expression select, bool disable, bool noNodeIfEmpty)
        {
            selectOp = new Operand(this, select, OperandRole.SINGLE_ATOMIC);
            disableEscaping = disable;
            this.noNodeIfEmpty = noNodeIfEmpty;
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(selectOp);
        }

        public override bool mayCreateNewNodes()
        {
            return true;
        }

        public override string getExpressionName()
        {
            return "valueOf";
        }
    }
}
