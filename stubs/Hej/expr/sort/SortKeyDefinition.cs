// Plain stand-in for the core engine's SortKeyDefinition class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a sort key (xsl:sort or an order-by spec): the key expression, as an operand
    /// of the sort expression.</summary>
    public class SortKeyDefinition : Expression
    {
        private readonly Operand sortKey;

        public override IEnumerable<Operand> operands()
        {
            return operandList(sortKey);
        }

        public override string getExpressionName()
        {
            return "sortKey";
        }
    }
}
