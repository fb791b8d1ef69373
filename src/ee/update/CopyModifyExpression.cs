using System;
using System.Collections.Generic;
using System.Linq;

using Saxon.Eej.ee.trans;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.trace;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.update
{
    /// <summary>
    /// Implements the copy and modify expression (lets you modify nodes in a tree and 
    /// return the result as a new tree). This class supports the XUF variant
    /// of the expression, which allows multiple copies to be made through the 
    /// "let" clause in XQuery, or within the copy expression in XSLT.
    /// </summary>  
    public class CopyModifyExpression : Expression
    {
        /// <summary>
        /// Passed to the pending update list when it is applied, so the modified copies are
        /// validated in this mode.
        /// </summary>
        private int validationMode;

        private Operand updateOp;
        private Operand returnOp;
        private Operand copyBindingsOp;

        public CopyModifyExpression(Expression updateExp, Expression returnExp, int validationMode)
        {
            updateOp = new Operand(this, updateExp, OperandRole.SINGLE_ATOMIC);
            returnOp = new Operand(this, returnExp, OperandRole.SAME_FOCUS_ACTION);
            // Built from the return expression only as a placeholder; callers must supply the real
            // bindings through setCopyBindings, as copy() does.
            copyBindingsOp = new Operand(this, returnExp, OperandRole.SINGLE_ATOMIC);
            this.validationMode = validationMode;
        }
        
        public override IEnumerable<Operand> operands()
        {
            return operandList(updateOp, returnOp, copyBindingsOp);
        }

        public Expression getUpdateExp()
        {
            return updateOp.getChildExpression();
        }
        
        public void setUpdateExp(Expression updateExp)
        {
            updateOp.setChildExpression(updateExp);
        }
        
        public Expression getReturnExp()
        {
            return returnOp.getChildExpression();
        }
        
        public void setReturnExp(Expression returnExp)
        {
            returnOp.setChildExpression(returnExp);
        }

        public Expression getCopyBindings()
        {
            return copyBindingsOp.getChildExpression();
        }
        
        public void setCopyBindings(Expression copyBindings)
        {
            copyBindingsOp.setChildExpression(copyBindings);
        }

        /// <summary>
        /// The whole expression yields the return clause, so its cardinality and item type come
        /// from there.
        /// </summary>
        protected internal override int computeCardinality()
        {
            return getReturnExp().getCardinality();
        }
        
        public override ItemType getItemType()
        {
            return getReturnExp().getItemType();
        }
        
        /// <summary>
        /// Not updating itself: its updates touch only fresh copies, so it may be used where
        /// updating expressions are not allowed.
        /// </summary>
        public override bool isUpdatingExpression()
        {
            return false;
        }
        
        public override string getExpressionName()
        {
            return "copy-modify";
        }

        /**
        * Check where permited update expressions are contained inside this expression.
        *
        * @throws XPathException if invalid use of update expressions found
        */
        public override void checkForUpdatingSubexpressions()
        {
            if (ExpressionTool.isNotAllowedInUpdatingContext(getUpdateExp()))
            {
                throw new XPathException("Expression in modify clause must be an updating expression (or () or error())", "XUST0002");
            }
            if (getReturnExp().isUpdatingExpression())
            {
                throw new XPathException("Expression in return clause must not be an updating expression", "XUST0001");
            }
        }

        /// <summary>
        /// The constructor puts the return expression in as bindings, so the copied bindings must
        /// be set afterwards.
        /// </summary>
        public override Expression copy(RebindingMap rebindings)
        {
            CopyModifyExpression exp = new CopyModifyExpression(
                 getUpdateExp().copy(rebindings), getReturnExp().copy(rebindings),
                validationMode);
            ExpressionTool.copyLocationInfo(this, exp);
            exp.setCopyBindings(getCopyBindings().copy(rebindings));
            return exp;
        }

        public override int getImplementationMethod()
        {
            return EVALUATE_METHOD | ITERATE_METHOD | PROCESS_METHOD;
        }

        /**
        * Diagnostic print of expression structure. The abstract expression tree
        * is written to the supplied output destination.
        */

        public override void export(ExpressionPresenter @out)
        {
            @out.startElement("copyModify", this);
            @out.emitAttribute("val", Validation.describe(validationMode));
            @out.setChildRole("bindings");
            getCopyBindings().export(@out);
            @out.setChildRole("modify");
            getUpdateExp().export(@out);
            @out.setChildRole("return");
            getReturnExp().export(@out);
            @out.endElement();
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            doUpdates(context);
            return getReturnExp().iterate(context);
        }

        public override Item evaluateItem(XPathContext context)
        {
            doUpdates(context);
            return getReturnExp().evaluateItem(context);

        }

        public override void process(Outputter output, XPathContext context)
        {
            doUpdates(context);
            getReturnExp().process(output, context);

        }

        /// <summary>
        /// Updates are applied before the return clause runs, so that clause sees the modified
        /// copies.
        /// </summary>
        private void doUpdates(XPathContext context)
        {
            PendingUpdateList pul = context.getConfiguration().newPendingUpdateList();
            getUpdateExp().evaluatePendingUpdates(context, pul);
            // The pending list is applied before the check below, so a disallowed change to an
            // original tree has already happened when the error is thrown.
            pul.apply(context, validationMode);

            // Evaluate the copyBindings variable to determine which copied nodes remain
            ISet<NodeInfo> copiedNodes = new HashSet<NodeInfo>();
            // Nodes bound by the copy clause; every updated tree root must be one of these.
            SequenceTool.supply(getCopyBindings().iterate(context),
                    new ItemConsumer<Item>((Item node) => { copiedNodes.Add((NodeInfo)node); }));

            // Verify that only the nodes that were actually copied have been updated.
            
            if (!pul.getAffectedTrees().All(copiedNodes.Contains))
            {
                // This error is only triggered if a non-permitted tree is modified, so it
                // contributes to optimizer correctness that we throw the error while the rest
                // of the expression is being evaluated, not while evaluating the PUL for this
                // expression.
                XPathException err = new XPathException("A node that was not created during the copy phase has been updated during the modify phase");
                err.setErrorCode("XUDY0014");
                err.setLocation(getLocation());
                err.setXPathContext(context);
                throw err;
            }


        }
    }
}
