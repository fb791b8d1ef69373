// Plain stand-in for the core engine's TryCatch class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a try/catch expression: the try operand and its catch clauses.</summary>
    public class TryCatch : Expression
    {
        /// <summary>Stand-in for one catch clause: the error names it catches and its operand.</summary>
        public class CatchClause
        {
            public int slotNumber = -1;
            public Operand catchOp;
            public QNameTest nameTest;
        }

        private readonly Operand tryOp;
        private readonly List<CatchClause> catchClauses = new List<CatchClause>();

        public TryCatch(Expression tryExpr)
        {
            tryOp = new Operand(this, tryExpr, OperandRole.SAME_FOCUS_ACTION);
        }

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
