// Plain stand-in for the core engine's GlobalVariableReference class: only the members that src/ uses.
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a reference to a global variable.</summary>
    public class GlobalVariableReference : VariableReference
    {
        public GlobalVariableReference(StructuredQName name) : base(name)
        {
        }

        public GlobalVariableReference(GlobalVariable var) : base(var)
        {
        }

        public override Expression copy(RebindingMap rebindings)
        {
            GlobalVariableReference r = new GlobalVariableReference(getVariableName());
            r.binding = binding;
            ExpressionTool.copyLocationInfo(this, r);
            return r;
        }

        public override string getExpressionName()
        {
            return "gVarRef";
        }
    }
}
