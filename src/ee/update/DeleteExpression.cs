using System;
using System.Collections.Generic;

using Saxon.Eej;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Hej.trace;

namespace Saxon.Eej.ee.update
{
    /// <summary>
    /// An delete expression, as defined in the XQuery update specification
    /// </summary>  
    public class DeleteExpression : BasicUpdatingExpression
    {
        private readonly Operand operand;

        public DeleteExpression(Expression target)
        {
            // INSPECT role: the operand's nodes are examined but not atomized or changed.
            operand = new Operand(this, target, OperandRole.INSPECT);
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(operand);
        }
        
        /**
        * Get the target expression (the expression identifying the node to be deleted)
        *
        * @return the target expression
        */

        public Expression getTargetExp() {
            return operand.getChildExpression();
        }

        /**
        * Set the target expression (the expression identifying the node to be deleted)
        *
        * @param targetExp the target expression
        */

        public void setTargetExp(Expression targetExp) {
            operand.setChildExpression(targetExp);
        }

        /**
        * Type-check the expression statically. We try to work out which nodes will be deleted
        * at compile time.
        *
        * @throws XPathException if the expression will never return any value
        */

        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            typeCheckChildren(visitor, contextInfo);
            RoleDiagnostic role = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "delete", 0);
            role.setErrorCode("XUTY0007");
            // Requires the target to be a sequence of nodes; a static type mismatch fails with
            // XUTY0007.
            setTargetExp(visitor.getConfiguration().getTypeChecker(false).staticTypeCheck(getTargetExp(), SequenceType.NODE_SEQUENCE, role, visitor));
            return this;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            DeleteExpression exp = new DeleteExpression(getTargetExp().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, exp);
            return exp;
        }

        /**
        * Diagnostic print of expression structure. The abstract expression tree
        * is written to the supplied output destination.
        */

        public override void export(ExpressionPresenter @out) {
            @out.startElement("delete", this);
            getTargetExp().export(@out);
            @out.endElement();
        }

        /**
        * Prepare an expression for delayed evaluation. This method is called when an updating
        * expression is used as the value expression of a transform copy clause.
        *
        * @param context the dynamic evaluation context
        * @param pul     the pending update list to which the actions of this expression are to be
        *                added.
        * @throws XPathException if an error is detected
        */

        public override void evaluatePendingUpdates(
            XPathContext context, PendingUpdateList pul) {
            try {
                SequenceIterator iter = getTargetExp().iterate(context);
                NodeInfo node;
                // An empty target sequence adds no actions.
                while ((node = (NodeInfo) iter.next()) != null) {
                    if (!(node is MutableNodeInfo)) {
                        XPathException err =
                                new XPathException("Node to be deleted is not an updateable node", "SXUP0081");
                        err.setLocation(getLocation());
                        throw err;
                    }
                    // Parentless nodes, such as document roots and detached nodes, are skipped
                    // without an error.
                    if (node.getParent() != null) {
                        // if the node has been deleted already, do nothing
                        try {
                            DeleteAction action = new DeleteAction(node);
                            action.setOriginator(this);
                            ((PendingUpdateListImpl) pul).add(action);
                        } catch (XPathException err) {
                            err.maybeSetLocation(getLocation());
                            err.maybeSetContext(context);
                            throw;
                        }
                    }
                }
            } catch (UncheckedXPathException e) {
                // Errors raised inside iteration come out unchecked and are rethrown in their
                // checked form.
                throw e.getXPathException();
            }
        }

        public override string getExpressionName() {
            return "delete";
        }

    }
}
