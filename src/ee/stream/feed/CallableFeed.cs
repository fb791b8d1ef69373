using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// Evaluates a call on a function whose streamed argument takes at most one item: the function
    /// is called once for the item that arrives (a streamed node being copied into a tree first), or
    /// with an empty sequence if none arrives. The other arguments are evaluated when the feed opens.
    /// </summary>
    public class CallableFeed : GroundedItemFeed
    {
        private readonly Function function;
        private readonly Expression[] args;
        private Sequence[] argValues;
        private int streamedArg = -1;
        private bool called;

        public CallableFeed(Function function, ItemFeed result, XPathContext context, Expression[] args) : base(result, context)
        {
            this.function = function;
            this.args = args;
        }

        public override void open(Saxon.Eej.ee.stream.watch.Terminator terminator)
        {
            base.open(terminator);
            argValues = new Sequence[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                if (streamedArg < 0 && Streamability.getSweep(args[i]) == Sweep.CONSUMING)
                {
                    streamedArg = i;
                }
                else
                {
                    argValues[i] = SequenceExtent.from(args[i].iterate(getContext()));
                }
            }
            called = false;
        }

        public override void append(Item item)
        {
            call(item);
        }

        private void call(Sequence arg)
        {
            if (hasFailed())
            {
                return;
            }
            called = true;
            if (streamedArg >= 0)
            {
                argValues[streamedArg] = arg;
            }
            try
            {
                processItems(function.call(getContext(), argValues).iterate(), getNextOutputter());
            }
            catch (Saxon.Hej.trans.XPathException e)
            {
                dynamicError(e);
            }
        }

        public override void close()
        {
            if (!called)
            {
                call(EmptySequence.getInstance());
            }
            getNextOutputter().close();
        }
    }
}
