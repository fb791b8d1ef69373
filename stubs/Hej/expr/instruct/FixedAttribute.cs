// Plain stand-in for the core engine's FixedAttribute class: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for an xsl:attribute instruction (or literal attribute) whose name is known statically.</summary>
    public class FixedAttribute : Instruction
    {
        private readonly NodeName attributeName;

        public int getAttributeFingerprint()
        {
            return attributeName.getFingerprint();
        }

        public override bool mayCreateNewNodes()
        {
            return true;
        }

        public override string getExpressionName()
        {
            return "att";
        }
    }
}
