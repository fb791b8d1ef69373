using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for a sequence of instructions (a block), of which one reads the stream: the
    /// instructions before it are evaluated when evaluation starts, the output of the streamed one
    /// passes through as it arrives, and the instructions after it are evaluated at the end, so the
    /// results stay in order.
    /// </summary>
    public class BlockAdjunct : StreamingAdjunct
    {
        public override FeedMaker getFeedMaker(int arg)
        {
            Block block = (Block)getExpression();
            return new FeedMakerDelegate((watchManager, @out, context) => new BlockFeed(block, arg, @out, context));
        }

        private sealed class BlockFeed : ItemFeed
        {
            private readonly Block block;
            private readonly int streamedChild;

            public BlockFeed(Block block, int streamedChild, ItemFeed result, XPathContext context) : base(block, result, context)
            {
                this.block = block;
                this.streamedChild = streamedChild;
            }

            private void evaluate(int from, int to)
            {
                for (int i = from; i < to; i++)
                {
                    try
                    {
                        processItems(block.getChildExpression(i).iterate(getContext()), getNextOutputter());
                    }
                    catch (XPathException e)
                    {
                        dynamicError(e);
                    }
                }
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                evaluate(0, streamedChild);
            }

            public override void close()
            {
                if (!hasFailed())
                {
                    evaluate(streamedChild + 1, block.size());
                }
                getNextOutputter().close();
            }
        }
    }
}
