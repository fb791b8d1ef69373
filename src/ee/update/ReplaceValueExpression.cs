/*
 * Represents an XQuery Update "replace value of node" expression with a target operand and a
 * replacement operand. typeCheck first checks both children, then rewrites the replacement into a
 * string-producing ValueOf and adds static checks that the target is a single node. At run time
 * evaluatePendingUpdates evaluates both operands and rejects values that the target's node kind
 * cannot hold. It does not change the tree: it adds a ReplaceValueAction to the pending update
 * list, which is applied later.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.query;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;



namespace Saxon.Eej.ee.update
{

    public class ReplaceValueExpression : BasicUpdatingExpression
    {

        /// <summary>
        /// The target only has to be inspected, not atomized, because it is the node whose value
        /// will be replaced.
        /// </summary>
        private readonly Operand targetOp;
        private readonly Operand replacementOp;

        public ReplaceValueExpression(Expression target, Expression replacement)
        {
            targetOp = new Operand(this, target, OperandRole.INSPECT);
            // The replacement is declared as a single atomic operand; typeCheck later reduces it
            // to one string-valued item.
            replacementOp = new Operand(this, replacement, OperandRole.SINGLE_ATOMIC);
        }

        public Expression getTargetExp()
        {
            return targetOp.getChildExpression();
        }

        public void setTargetExp(Expression targetExpression)
        {
            targetOp.setChildExpression(targetExpression);
        }

        public Expression getReplacementExp()
        {
            return replacementOp.getChildExpression();
        }

        public void setReplacementExp(Expression replacement)
        {
            replacementOp.setChildExpression(replacement);
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(targetOp, replacementOp);
        }

        /// <summary>
        /// The order matters: children are checked first, so the stringify rewrite and the target
        /// checks work on already type-checked subexpressions.
        /// </summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            typeCheckChildren(visitor, contextInfo);

            Expression replacement = getReplacementExp();
            // Turns the replacement into a string-producing expression under the query's static
            // context; the result is read back through the getter before the ValueOf wrapper is
            // added.
            Expression stringified = XQueryParser.stringify(replacement, true, visitor.getStaticContext());
            setReplacementExp(stringified);
            replacement = getReplacementExp();
            // The ValueOf wrapper makes the replacement evaluate to one item, whose string value
            // evaluatePendingUpdates then reads.
            setReplacementExp(new ValueOf(replacement, false, true));


            TypeChecker tc = visitor.getConfiguration().getTypeChecker(false);
            RoleDiagnostic role = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "replace", 0);
            role.setErrorCode("XUDY0027");

            // An empty target is checked first so that it is reported as XUDY0027, before the
            // node-type check below can raise a different code.
            setTargetExp(tc.staticTypeCheck(getTargetExp(), SequenceType.NON_EMPTY_SEQUENCE, role, visitor));

            // A fresh RoleDiagnostic is built so that the second check reports XUTY0008 rather
            // than the first check's code.
            role = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "replace", 0);
            role.setErrorCode("XUTY0008");

            // Together with the non-empty check above, this leaves exactly one node; for example,
            // a target of two nodes or of an atomic value fails here with XUTY0008.
            setTargetExp(tc.staticTypeCheck(getTargetExp(), SequenceType.OPTIONAL_NODE, role, visitor));

            return this;
        }

        /// <summary>
        /// Copies whatever child expressions are current, which after typeCheck include the ValueOf
        /// wrapper; the constructor creates fresh Operand objects for the copy.
        /// </summary>
        public override Expression copy(RebindingMap rebindings)
        {
            Expression replac = getReplacementExp();
            ReplaceValueExpression rv2 = new ReplaceValueExpression(
                    getTargetExp().copy(rebindings), replac.copy(rebindings));
            ExpressionTool.copyLocationInfo(this, rv2);
            return rv2;
        }

        public override void export(ExpressionPresenter @out)
        {
            @out.startElement("replaceValue", this);
            getTargetExp().export(@out);
            getReplacementExp().export(@out);
            @out.endElement();
        }

        public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
        {
            Item val = getReplacementExp().evaluateItem(context);
            // An empty replacement is treated as the empty string, so the node's value is cleared
            // rather than an error being raised.
            string repVal = val == null ? "" : val.getStringValue();
            // The cast relies on the target checks added in typeCheck.
            NodeInfo target = (NodeInfo)getTargetExp().evaluateItem(context);
            XPathException err = null;
            // Element, attribute and text targets have no case here and pass straight on. For
            // example, the comment value "a--b" and the comment value "note-" both fail with
            // XQDY0072, while "a-b" is accepted.
            switch (target.getNodeKind())
            {
                case Type.COMMENT:
                    if (repVal.Contains("--"))
                    {
                        err = new XPathException("Replacement comment value cannot contain two adjacent hyphens", "XQDY0072");
                    }
                    else if (repVal.EndsWith("-"))
                    {
                        err = new XPathException("Replacement comment value cannot end with a hyphen", "XQDY0072");
                    }
                    break;
                case Type.PROCESSING_INSTRUCTION:
                    if (repVal.Contains("?>"))
                    {
                        err = new XPathException("Replacement processing instruction value cannot contain '?>'", "XQDY0026");
                    }
                    break;
                case Type.DOCUMENT:
                    err = new XPathException("Cannot replace the value of a document node",
                        "XUTY0008");
                    break;
                case Type.NAMESPACE:
                    err = new XPathException("Cannot replace the value of a namespace node",
                        "XUTY0008");
                    break;
            }
            // The node-kind errors get the location and dynamic context before they are thrown.
            if (err != null)
            {
                err.setLocation(getLocation());
                err.setXPathContext(context);
                throw err;
            }
            // This check comes after the node-kind checks, so an immutable comment whose value
            // holds "--" still reports XQDY0072 rather than SXUP0081.
            if (!(target is MutableNodeInfo))
            {
                XPathException e = new XPathException("Target node of replace expression is not updateable", "SXUP0081");
                e.setLocation(getLocation());
                throw e;
            }
            try
            {
                // Errors raised while building the action get a location and context only if they
                // have none yet, and are then rethrown unchanged.
                ReplaceValueAction action =
                        new ReplaceValueAction(StringView.tidy(repVal), (MutableNodeInfo)target);
                action.setOriginator(this);
                ((PendingUpdateListImpl)pul).add(action);

            }
            catch (XPathException e)
            {
                e.maybeSetLocation(getLocation());
                e.maybeSetContext(context);
                throw;
            }
        }

        /// <summary>
        /// Gives the same name that export uses for its element.
        /// </summary>
        public override string getExpressionName()
        {
            return "replaceValue";
        }
    }

}
