// Plain stand-in for the core engine's Block class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a sequence of instructions or expressions evaluated one after another.</summary>
    public class Block : Instruction
    {
        private readonly Operand[] children;

        public Block(Expression[] children)
        {
            this.children = new Operand[children.Length];
            for (int i = 0; i < children.Length; i++)
            {
                this.children[i] = new Operand(this, children[i], OperandRole.SAME_FOCUS_ACTION);
            }
        }

        /// <summary>A block of the expressions, or the single expression itself, or an empty sequence.</summary>
        public static Expression makeBlock(IList<Expression> list)
        {
            if (list.Count == 0)
            {
                return Literal.makeEmptySequence();
            }
            if (list.Count == 1)
            {
                return list[0];
            }
            Expression[] a = new Expression[list.Count];
            list.CopyTo(a, 0);
            Block b = new Block(a);
            ExpressionTool.copyLocationInfo(a[0], b);
            return b;
        }

        public Operand[] getOperanda()
        {
            return children;
        }

        public Expression getChildExpression(int n)
        {
            return children[n].getChildExpression();
        }

        public int size()
        {
            return children.Length;
        }

        public override IEnumerable<Operand> operands()
        {
            return children;
        }

        public override string getExpressionName()
        {
            return "sequence";
        }
    }
}
