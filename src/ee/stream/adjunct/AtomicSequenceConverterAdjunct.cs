using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for the conversion of a sequence of atomic values to a required type (as in
    /// function conversion rules): each value of the streamed operand is converted as it arrives, by
    /// evaluating the conversion with that value standing for the operand.
    /// </summary>
    public class AtomicSequenceConverterAdjunct : TransmissionAdjunct
    {
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed outputItemFeed, XPathContext context)
        {
            return new ConvertingFeed(getExpression(), outputItemFeed, context);
        }

        private sealed class ConvertingFeed : AtomicItemFeed
        {
            public ConvertingFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context)
            {
            }

            public override void append(Item item)
            {
                if (hasFailed())
                {
                    return;
                }
                AtomicSequenceConverter converter = (AtomicSequenceConverter)getExpression();
                Operand operand = converter.getOperand();
                Expression original = operand.getChildExpression();
                operand.setChildExpression(Literal.makeLiteral((Saxon.Hej.value.AtomicValue)item, original));
                try
                {
                    processItems(converter.iterate(getContext()), getNextOutputter());
                }
                catch (XPathException e)
                {
                    dynamicError(e);
                }
                finally
                {
                    operand.setChildExpression(original);
                }
            }
        }
    }
}
