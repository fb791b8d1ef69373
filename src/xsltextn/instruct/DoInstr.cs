/*
 * Evaluates an action expression only for its side effects, discarding the result and writing
 * nothing to the output. It reports the same fixed intrinsic dependency value as Assign, and its
 * export form is a "do" element wrapping the action expression.
 */
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.xsltextn.instruct
{
    /**
     * An expression implementing the saxon:do instruction
     * <p>This class is just for the <code>saxon:do</code> instruction</p>
     */

    public class DoInstr : Instruction
    {

        private readonly Operand actionOp;


        public DoInstr(Expression select)
        {
            // The single operand holds the action, whose value is never used.
            actionOp = new Operand(this, select, OperandRole.NAVIGATE);
        }

        public Expression getActionExpr()
        {
            return actionOp.getChildExpression();
        }


        public override IEnumerable<Operand> operands()
        {
            return actionOp;
        }

        public override int getIntrinsicDependencies()
        {
            return 33554432;
        }


        public override Expression copy(RebindingMap rebindings)
        {
            // Only the action is copied with the rebindings; location information is copied
            // separately so errors in the copy point to the same place.
            DoInstr f = new DoInstr(getActionExpr().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, f);
            return f;
        }

        public override int getInstructionNameCode() { return 262; }

        public override TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            // Grounding reads the entire result, which forces the action to be evaluated in full;
            // the value is then dropped.
            SequenceTool.toGroundedValue(getActionExpr().iterate(context));
            return null;
        }


        public override void export(ExpressionPresenter destination)
        {
            destination.startElement("do", (Expression)this);
            getActionExpr().export(destination);
            destination.endElement();
        }

    }
}
