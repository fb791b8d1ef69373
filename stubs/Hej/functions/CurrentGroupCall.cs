// Plain stand-in for the core engine's current-group() call: only the members that src/ uses.
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;

namespace Saxon.Hej.functions
{
    /// <summary>A call on current-group(): it knows the xsl:for-each-group instruction that controls it.</summary>
    public class CurrentGroupCall : Expression
    {
        private ForEachGroup controllingInstruction;
        private bool isInLoop;

        public ForEachGroup getControllingInstruction()
        {
            return controllingInstruction;
        }

        /// <summary>Whether the call lies in a higher-order operand (repeatedly evaluated) of the controlling instruction.</summary>
        public bool isInHigherOrderOperand()
        {
            return isInLoop;
        }
    }
}
