using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// The feed for the streamed xsl:with-param of an xsl:next-iteration: the items of that
    /// parameter's value (streamed nodes being copied into trees) are kept, and when the feed is
    /// closed, that is when the current item of the xsl:iterate has been read, xsl:next-iteration is
    /// evaluated in the ordinary way with the kept items standing for the parameter's value. That
    /// evaluation sets the parameter values that the enclosing IterateAction uses for the next item.
    /// </summary>
    public class NextIterationFeed : BufferingFeed
    {
        private readonly int argumentIndex;

        public NextIterationFeed(Expression nextIterationExpr, ItemFeed result, XPathContext context, int argumentIndex)
            : base(nextIterationExpr, result, context)
        {
            this.argumentIndex = argumentIndex;
        }

        /// <summary>The operand of xsl:next-iteration whose value this feed is given.</summary>
        protected override Operand getStreamedOperand()
        {
            return getExpression().operands().ElementAtOrDefault(argumentIndex)
                ?? throw new XPathException("No operand " + argumentIndex + " in " + getExpression().toShortString());
        }
    }
}
