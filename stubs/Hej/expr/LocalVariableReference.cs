// Plain stand-in for the core engine's LocalVariableReference class: only the members that src/ uses.
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a reference to a local variable.</summary>
    public class LocalVariableReference : VariableReference
    {
        public LocalVariableReference(StructuredQName name) : base(name)
        {
        }

        public LocalVariableReference(LocalBinding binding) : base(binding)
        {
        }

        public override LocalBinding getBinding()
        {
            return binding as LocalBinding;
        }

        /// <summary>
        /// The stub's copy sets only the name, binding and location, and it accepts a null
        /// rebindings map; it does not register the new reference with its binding.
        /// </summary>
        public override Expression copy(RebindingMap rebindings)
        {
            LocalVariableReference r = new LocalVariableReference(getVariableName());
            Binding b = rebindings == null ? null : rebindings.get(binding);
            r.binding = b ?? binding;
            ExpressionTool.copyLocationInfo(this, r);
            return r;
        }

        public override Sequence evaluateVariable(XPathContext context)
        {
            return context.getStackFrame().getStackFrameValues()[((LocalBinding)binding).getLocalSlotNumber()];
        }

        public override string getExpressionName()
        {
            return "locVarRef";
        }
    }
}
