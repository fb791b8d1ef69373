// Plain stand-in for the core engine's UseAttributeSet class: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a use of an attribute set (xsl:use-attribute-sets).</summary>
    public class UseAttributeSet : Instruction
    {
        private readonly StructuredQName targetName;
        private bool streamable;

        public StructuredQName getTargetAttributeSetName()
        {
            return targetName;
        }

        public bool isDeclaredStreamable()
        {
            return streamable;
        }

        public override string getExpressionName()
        {
            return "useAS";
        }
    }
}
