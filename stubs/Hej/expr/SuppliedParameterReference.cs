// Plain stand-in for the core engine's SuppliedParameterReference class: only the members that src/ uses.
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a reference to a parameter value held in a stack frame slot.</summary>
    public class SuppliedParameterReference : Expression
    {
        private readonly int slotNumber;

        public SuppliedParameterReference(int slot)
        {
            slotNumber = slot;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            SuppliedParameterReference r = new SuppliedParameterReference(slotNumber);
            ExpressionTool.copyLocationInfo(this, r);
            return r;
        }

        public override int getImplementationMethod()
        {
            return EVALUATE_METHOD | ITERATE_METHOD;
        }

        public override int getIntrinsicDependencies()
        {
            return StaticProperty.DEPENDS_ON_LOCAL_VARIABLES;
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            return context.getStackFrame().getStackFrameValues()[slotNumber].iterate();
        }

        public override string getExpressionName()
        {
            return "supplied";
        }
    }
}
