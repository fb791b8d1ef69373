// Plain stand-in for the core engine's NumberInstruction class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.pattern;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for the numbering part of xsl:number: select, level and the count and from patterns.</summary>
    public class NumberInstruction : Expression
    {
        public const int ANY = 2;

        private readonly Operand selectOp;
        private readonly int level;
        private readonly Pattern count;
        private readonly Pattern from;

        public Expression getSelect()
        {
            return selectOp.getChildExpression();
        }

        public int getLevel()
        {
            return level;
        }

        public Pattern getCount()
        {
            return count;
        }

        public Pattern getFrom()
        {
            return from;
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(selectOp);
        }

        public override string getExpressionName()
        {
            return "xsl:number";
        }
    }
}
