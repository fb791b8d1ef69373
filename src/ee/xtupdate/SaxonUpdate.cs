using System.Collections.Generic;
using System.Linq;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.xtupdate
{
    /// <summary>
    /// The saxon:update instruction (XSLT updates). The select attribute chooses the nodes to be
    /// updated; each is copied, and the update instructions in the body (saxon:change,
    /// saxon:delete, saxon:insert, saxon:rename, saxon:replace) are evaluated with the copy as
    /// context item. Their changes are applied to the copy, which is the result; the original
    /// nodes are not changed, as with copy-modify in XQuery Update.
    /// </summary>
    public class SaxonUpdate : SaxonUpdateElement
    {
        protected internal override bool mayContainSequenceConstructor()
        {
            return true;
        }

        public override void validate(ComponentDeclaration decl)
        {
            getConfiguration().checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XSLT, "saxon:update", getPackageData().getLocalLicenseId());
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            Expression body = compileContent(exec, decl);
            CopyOf copier = new CopyOf(select, true, Validation.STRIP, null, true);
            copier.setCopyForUpdate(true);
            return new UpdateInstruction(copier, body);
        }

        /// <summary>
        /// Reports a static error unless the element stands (at any depth) inside saxon:update:
        /// the update instructions only make sense there.
        /// </summary>
        internal static void checkWithinUpdate(StyleElement element, string name)
        {
            NodeInfo parent = element.getParent();
            while (parent is StyleElement)
            {
                if (parent is SaxonUpdate)
                {
                    return;
                }
                parent = parent.getParent();
            }
            element.compileError(name + " may be used only within saxon:update", "XTSE0010");
        }

        /// <summary>
        /// The compiled saxon:update: copies the selected nodes, applies the pending updates of the
        /// body to each copy in turn, and writes the updated copies to the output.
        /// </summary>
        public class UpdateInstruction : Instruction
        {
            private readonly Operand selectOp;
            private readonly Operand bodyOp;

            public UpdateInstruction(Expression select, Expression body)
            {
                selectOp = new Operand(this, select, OperandRole.FOCUS_CONTROLLING_SELECT);
                bodyOp = new Operand(this, body, OperandRole.FOCUS_CONTROLLED_ACTION);
            }

            public Expression getSelect()
            {
                return selectOp.getChildExpression();
            }

            public Expression getBody()
            {
                return bodyOp.getChildExpression();
            }

            public override IEnumerable<Operand> operands()
            {
                return operandList(selectOp, bodyOp);
            }

            public override ItemType getItemType()
            {
                return getSelect().getItemType();
            }

            protected internal override int computeCardinality()
            {
                return getSelect().getCardinality();
            }

            public override bool mayCreateNewNodes()
            {
                return true;
            }

            public override string getExpressionName()
            {
                return "saxon:update";
            }

            public override Expression copy(RebindingMap rebindings)
            {
                UpdateInstruction u = new UpdateInstruction(getSelect().copy(rebindings), getBody().copy(rebindings));
                ExpressionTool.copyLocationInfo(this, u);
                return u;
            }

            public override TailCall processLeavingTail(Outputter output, XPathContext context)
            {
                XPathContext c2 = context.newMinorContext();
                FocusIterator copies = c2.trackFocus(getSelect().iterate(context));
                Item copy;
                while ((copy = copies.next()) != null)
                {
                    PendingUpdateList pul = context.getConfiguration().newPendingUpdateList();
                    getBody().evaluatePendingUpdates(c2, pul);
                    pul.apply(c2, Validation.SKIP);
                    // Only the copy made for this round may have been changed.
                    if (pul.getAffectedTrees().Any(tree => !tree.isSameNodeInfo((NodeInfo)copy)))
                    {
                        XPathException err = new XPathException(
                            "saxon:update has changed a node that is not part of the copy being updated", "XUDY0014");
                        err.setLocation(getLocation());
                        err.setXPathContext(context);
                        throw err;
                    }
                    output.append(copy);
                }
                return null;
            }

            public override void export(ExpressionPresenter destination)
            {
                destination.startElement("update", (Expression)this);
                destination.setChildRole("select");
                getSelect().export(destination);
                destination.setChildRole("body");
                getBody().export(destination);
                destination.endElement();
            }
        }
    }
}
