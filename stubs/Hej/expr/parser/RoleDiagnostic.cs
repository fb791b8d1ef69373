// Plain stand-in for the core engine's RoleDiagnostic class: only the members that src/ uses.

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for the description of the role an expression plays (which argument, which
    /// variable ...), used in type error messages.</summary>
    public class RoleDiagnostic
    {
        public const int VARIABLE = 3;
        public const int INSTRUCTION = 4;
        public const int UPDATING_EXPR = 10;

        private readonly int kind;
        private readonly string operation;
        private readonly int operand;
        private string errorCode = "XPTY0004";

        public RoleDiagnostic(int kind, string operation, int operand)
        {
            this.kind = kind;
            this.operation = operation;
            this.operand = operand;
        }

        public void setErrorCode(string code)
        {
            if (code != null)
            {
                errorCode = code;
            }
        }
    }
}
