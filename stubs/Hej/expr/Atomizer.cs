// Plain stand-in for the core engine's Atomizer class: only the members that src/ uses.
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the atomization of its operand.</summary>
    public class Atomizer : UnaryExpression
    {
        private readonly RoleDiagnostic role;

        private Atomizer(Expression sequence, RoleDiagnostic role) : base(sequence)
        {
            this.role = role;
        }

        public static Expression makeAtomizer(Expression sequence, RoleDiagnostic role)
        {
            Atomizer a = new Atomizer(sequence, role);
            ExpressionTool.copyLocationInfo(sequence, a);
            return a;
        }

        public override string getExpressionName()
        {
            return "data";
        }
    }
}
