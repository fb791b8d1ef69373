using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// The feed for the streamed xsl:with-param of an xsl:next-iteration: the items of that
    /// parameter's value (streamed nodes being copied into trees) are kept, and when the feed is
    /// closed, that is when the current item of the xsl:iterate has been read, xsl:next-iteration is
    /// evaluated in the ordinary way with the kept items standing for the parameter's value. That
    /// evaluation sets the parameter values that the enclosing IterateAction uses for the next item.
    /// </summary>
    public class NextIterationFeed : GroundedItemFeed
    {
        private readonly int argumentIndex;
        private readonly List<Item> buffer = new List<Item>();

        public NextIterationFeed(Expression nextIterationExpr, ItemFeed result, XPathContext context, int argumentIndex)
            : base(nextIterationExpr, result, context)
        {
            this.argumentIndex = argumentIndex;
        }

        public override void append(Item item)
        {
            if (!hasFailed())
            {
                buffer.Add(item);
            }
        }

        /// <summary>The operand of xsl:next-iteration whose value this feed is given.</summary>
        private Operand getStreamedOperand()
        {
            int i = 0;
            foreach (Operand o in getExpression().operands())
            {
                if (i++ == argumentIndex)
                {
                    return o;
                }
            }
            throw new XPathException("No operand " + argumentIndex + " in " + getExpression().toShortString());
        }

        public override void close()
        {
            if (!hasFailed())
            {
                Expression exp = getExpression();
                try
                {
                    Operand streamedOp = getStreamedOperand();
                    Expression streamed = streamedOp.getChildExpression();
                    streamedOp.setChildExpression(Literal.makeLiteral(SequenceExtent.makeSequenceExtent(buffer), streamed));
                    try
                    {
                        processItems(exp.iterate(getContext()), getNextOutputter());
                    }
                    finally
                    {
                        streamedOp.setChildExpression(streamed);
                    }
                }
                catch (XPathException e)
                {
                    dynamicError(e);
                }
            }
            buffer.Clear();
            getNextOutputter().close();
        }
    }
}
