// Plain stand-in for the core engine's WithParam class: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for an xsl:with-param: the parameter name, its value expression and whether it is a tunnel parameter.</summary>
    public class WithParam
    {
        private readonly StructuredQName variableQName;
        private readonly Expression select;

        public StructuredQName getVariableQName()
        {
            return variableQName;
        }

        public Expression getSelectExpression()
        {
            return select;
        }
    }
}
