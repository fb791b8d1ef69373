// Plain stand-in for the core engine's AccumulatorRule class: only the members that src/ uses.
using Saxon.Hej.expr.instruct;
using Saxon.Hej.trans.rules;

namespace Saxon.Hej.expr.accum
{
    /// <summary>Stand-in for an xsl:accumulator-rule: the new-value expression, its stack frame, and
    /// whether it applies after the node's descendants (and captures the node).</summary>
    public class AccumulatorRule : RuleTarget
    {
        private readonly Expression newValueExpression;
        private readonly SlotManager stackFrameMap;
        private readonly bool postDescent;
        private bool capturing;

        public AccumulatorRule(Expression newValueExpression, SlotManager stackFrameMap, bool postDescent)
        {
            this.newValueExpression = newValueExpression;
            this.stackFrameMap = stackFrameMap;
            this.postDescent = postDescent;
        }

        public Expression getNewValueExpression()
        {
            return newValueExpression;
        }

        public SlotManager getStackFrameMap()
        {
            return stackFrameMap;
        }

        public bool isPostDescent()
        {
            return postDescent;
        }

        public bool isCapturing()
        {
            return capturing;
        }
    }
}
