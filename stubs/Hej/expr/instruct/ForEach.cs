// Plain stand-in for the core engine's ForEach class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.trace;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for xsl:for-each (and the simple mapping operator): the select expression,
    /// the action and, for multi-threaded evaluation, the number of threads.</summary>
    public class ForEach : Instruction
    {
        protected bool containsTailCall;
        protected Operand selectOp;
        protected Operand actionOp;
        protected Operand threadsOp;
        private bool isInstr = true;

        public ForEach(Expression select, Expression action) : this(select, action, false, null)
        {
        }

        public ForEach(Expression select, Expression action, bool containsTailCall, Expression threads)
        {
            selectOp = new Operand(this, select, OperandRole.FOCUS_CONTROLLING_SELECT);
            actionOp = new Operand(this, action, OperandRole.FOCUS_CONTROLLED_ACTION);
            if (threads != null)
            {
                threadsOp = new Operand(this, threads, OperandRole.SINGLE_ATOMIC);
            }
            this.containsTailCall = containsTailCall && action is TailCallReturner;
        }

        public Expression getSelect()
        {
            return selectOp.getChildExpression();
        }

        public Expression getAction()
        {
            return actionOp.getChildExpression();
        }

        public Expression getThreads()
        {
            return threadsOp == null ? null : threadsOp.getChildExpression();
        }

        public Expression getSelectExpression()
        {
            return getSelect();
        }

        public Expression getActionExpression()
        {
            return getAction();
        }

        public Expression getNumberOfThreadsExpression()
        {
            return getThreads();
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(selectOp, actionOp, threadsOp);
        }

        /// <summary>Says whether this is an xsl:for-each instruction (true) or a simple mapping expression (false).</summary>
        public void setInstruction(bool inst)
        {
            isInstr = inst;
        }

        public override bool isInstruction()
        {
            return isInstr;
        }

        public virtual bool isMultiThreaded(Configuration config)
        {
            return false;
        }

        /// <summary>Adds the threading details to an export; nothing to add for a single-threaded for-each.</summary>
        protected internal virtual void explainThreads(ExpressionPresenter @out)
        {
        }

        public override string getExpressionName()
        {
            return "forEach";
        }
    }
}
