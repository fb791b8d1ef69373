/*
 * Evaluates a select expression and stores its fully materialized value as the new value of a
 * global variable, held in the controller's bindery for the current package. The target variable
 * arrives through fixup, and typeCheck, processLeavingTail and export all depend on it. typeCheck
 * checks the select expression against the variable's required type.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.value;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.xsltextn.instruct
{
    public class Assign : Instruction, BindingReference
    {

        private readonly Operand selectOp;
        /// <summary>
        /// Null until fixup runs; copy carries it across unchanged.
        /// </summary>
        private GlobalVariable binding;

        public Assign(Expression select)
        {
            selectOp = new Operand(this, select, OperandRole.NAVIGATE);
        }

        /// <summary>
        /// Ignores all its arguments, so no static type information is recorded here.
        /// </summary>
        public void setStaticType(SequenceType type, GroundedValue constantValue, int properties) {}
        public void setSelectExpr(Expression select)
        {
            selectOp.setChildExpression(select);
        }
        public Expression getSelectExpr()
        {
            return selectOp.getChildExpression();
        }


        public override IEnumerable<Operand> operands()
        {
            return selectOp;
        }

        /// <summary>
        /// The cast means a binding that is not a GlobalVariable fails here with an
        /// InvalidCastException.
        /// </summary>
        public void fixup(Hej.expr.Binding binding)
        {
            this.binding = (GlobalVariable)binding;
        }

        public override Expression typeCheck(Hej.expr.parser.ExpressionVisitor visitor, Hej.expr.parser.ContextItemStaticInfo contextInfo) {
            // Children are type-checked first so that the select expression's own type is known
            // before it is checked against the variable's required type.
            typeCheckChildren(visitor, contextInfo);
            Hej.expr.parser.TypeChecker tc = visitor.getConfiguration().getTypeChecker(false);
            // The role names the variable so that a type error reports which variable was being
            // assigned.
            Hej.expr.parser.RoleDiagnostic role = new Hej.expr.parser.RoleDiagnostic(Hej.expr.parser.RoleDiagnostic.VARIABLE, binding.getObjectName().getDisplayName(), 0);
            // The static check may wrap or replace the select expression, so the operand is reset
            // to its result.
            selectOp.setChildExpression(tc.staticTypeCheck(getSelectExpr(), binding.getRequiredType(), role, visitor));
            return this;
        }

        public override int getIntrinsicDependencies()
        {
            return 33554432;
        }


        public override Expression copy(Hej.expr.parser.RebindingMap rebindings)
        {
            Assign assign = new Assign(getSelectExpr().copy(rebindings));
            Hej.expr.parser.ExpressionTool.copyLocationInfo(this, assign);
            // Only the select expression is copied with the rebindings; the copy assigns to the
            // same variable object.
            assign.binding = binding;
            return assign;
        }

        public override int getInstructionNameCode() { return 257;  }

        public override TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            if (binding == null)
            {
                throw new Ejava.lang.IllegalStateException("saxon:assign binding has not been fixed up");
            }
            // The whole sequence is grounded before storing, so the variable holds concrete items.
            GroundedValue val = SequenceTool.toGroundedValue(getSelectExpr().iterate(context));
            context.getController().getBindery(getPackageData()).setGlobalVariable(binding, val);
            // Nothing is written to the output and there is no tail call.
            return null;
        }


        public override void export(ExpressionPresenter destination)
        {
            // Export fails outright for the JS target rather than producing an element that target
            // cannot run.
            if ("JS".Equals(((ExpressionPresenter.ExportOptions)destination.getOptions()).target))
            {
                throw new Hej.trans.XPathException("Export failure: SaxonJS does not implement saxon:assign");
            }
            destination.startElement("assign", (Expression)this);
            destination.emitAttribute("name", binding.getVariableQName());
            getSelectExpr().export(destination);
            destination.endElement();
        }


    }
}
