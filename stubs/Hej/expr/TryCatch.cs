// Plain stand-in for the core engine's TryCatch class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.pattern;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a try/catch expression: the try operand and its catch clauses.</summary>
    public class TryCatch : Expression
    {
        /// <summary>Stand-in for one catch clause: the error names it catches and its operand.</summary>
        public class CatchClause
        {
            public Operand catchOp;
            public QNameTest nameTest;
        }

        private readonly Operand tryOp;
        private readonly List<CatchClause> catchClauses = new List<CatchClause>();

        public CatchClause[] getCatchClauses()
        {
            return catchClauses.ToArray();
        }

        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand>();
            list.Add(tryOp);
            foreach (CatchClause c in catchClauses)
            {
                list.Add(c.catchOp);
            }
            return list;
        }

        public override string getExpressionName()
        {
            return "tryCatch";
        }
    }
}
