using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// The feed used for an expression that has no streaming implementation of its own: the items of
    /// the streamed operand (streamed nodes being copied into trees) are kept until the end, and the
    /// expression is then evaluated in the ordinary way with the kept items standing for its
    /// consuming operand, which was marked as a ConsumingOperand when the feed maker was made.
    /// </summary>
    public class BufferingFeed : GroundedItemFeed
    {
        private readonly List<Item> buffer = new List<Item>();

        public BufferingFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context)
        {
        }

        public override void append(Item item)
        {
            buffer.Add(item);
        }

        /// <summary>The operand whose value the kept items stand for.</summary>
        protected virtual Operand getStreamedOperand()
        {
            foreach (Operand o in getExpression().operands())
            {
                if (o.getChildExpression() is ConsumingOperand)
                {
                    return o;
                }
            }
            throw new Saxon.Hej.trans.XPathException("No streamed operand found for " + getExpression().toShortString());
        }

        public override void close()
        {
            if (!hasFailed())
            {
                Operand consuming = getStreamedOperand();
                Expression streamed = consuming.getChildExpression();
                consuming.setChildExpression(Literal.makeLiteral(SequenceExtent.makeSequenceExtent(buffer), streamed));
                try
                {
                    processItems(getExpression().iterate(getContext()), getNextOutputter());
                }
                catch (Saxon.Hej.trans.XPathException e)
                {
                    dynamicError(e);
                }
                finally
                {
                    consuming.setChildExpression(streamed);
                }
            }
            buffer.Clear();
            getNextOutputter().close();
        }
    }
}
