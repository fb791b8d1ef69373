using System.Text;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for fn:codepoints-to-string(): the characters of the streamed integers are
    /// collected as they arrive, and the string is sent at the end.
    /// </summary>
    public class CodepointsToStringStreamer : StreamingAdjunct, FeedMaker
    {
        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new CodepointsFeed(getExpression(), @out, context);
        }

        private sealed class CodepointsFeed : AtomicItemFeed
        {
            private readonly StringBuilder buffer = new StringBuilder();

            public CodepointsFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context)
            {
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                buffer.Clear();
            }

            public override void append(Item item)
            {
                if (hasFailed())
                {
                    return;
                }
                long cp = ((IntegerValue)item).longValue();
                bool valid = cp == 0x9 || cp == 0xA || cp == 0xD || (cp >= 0x20 && cp <= 0xD7FF) ||
                             (cp >= 0xE000 && cp <= 0xFFFD) || (cp >= 0x10000 && cp <= 0x10FFFF);
                if (!valid)
                {
                    dynamicError(new XPathException("Invalid XML character [x" + cp.ToString("X") + "]", "FOCH0001"));
                    return;
                }
                buffer.Append(char.ConvertFromUtf32((int)cp));
            }

            public override void close()
            {
                if (!hasFailed())
                {
                    getNextOutputter().append(new StringValue(buffer.ToString()));
                }
                getNextOutputter().close();
            }
        }
    }
}
