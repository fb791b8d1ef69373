// Plain stand-in for the core engine's ApplyTemplates class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for xsl:apply-templates: the select expression, the mode and the parameters.</summary>
    public class ApplyTemplates : Instruction
    {
        private readonly Operand selectOp;
        private readonly Component.M mode;
        private WithParam[] actualParams = new WithParam[0];
        private WithParam[] tunnelParams = new WithParam[0];

        public Expression getSelectExpression()
        {
            return selectOp.getChildExpression();
        }

        /// <summary>The mode to use: the one named, or for mode="#current" the context's current mode.</summary>
        public Component.M getTargetMode(XPathContext context)
        {
            return mode ?? context.getCurrentMode();
        }

        public WithParam[] getActualParams()
        {
            return actualParams;
        }

        public WithParam[] getTunnelParams()
        {
            return tunnelParams;
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(selectOp);
        }

        public override string getExpressionName()
        {
            return "applyTemplates";
        }
    }
}
