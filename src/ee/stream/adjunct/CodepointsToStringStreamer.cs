/*
 * Turns each streamed integer into its character and appends it to a buffer, which open clears.
 * Close sends the whole buffer as one string value, unless an error has been reported.
 */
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
                // Each item is taken to be an integer value.
                long cp = ((IntegerValue)item).longValue();
                // A code point is rejected if it is below 0, above 0x10FFFF, or refused by the
                // configuration's character checker.
                if (cp < 0 || cp > 0x10FFFF || !getContext().getConfiguration().getValidCharacterChecker().test((int)cp))
                {
                    dynamicError(new XPathException("Invalid XML character [x" + cp.ToString("X") + "]", "FOCH0001"));
                    return;
                }
                // Code points above 0xFFFF become two UTF-16 chars, for example 0x1F600 gives a
                // surrogate pair.
                buffer.Append(char.ConvertFromUtf32((int)cp));
            }

            public override void close()
            {
                if (!hasFailed())
                {
                    // With no input the buffer is empty, so the result is the zero-length string.
                    getNextOutputter().append(new StringValue(buffer.ToString()));
                }
                getNextOutputter().close();
            }
        }
    }
}
