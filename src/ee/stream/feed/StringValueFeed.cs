using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// Replaces each item by its string value (a streamed node being copied into a tree first); an
    /// empty input gives the zero-length string, as string(()) does.
    /// </summary>
    public class StringValueFeed : GroundedItemFeed
    {
        private bool found;

        public StringValueFeed(ItemFeed result, XPathContext context) : base(result, context)
        {
        }

        public override void open(Saxon.Eej.ee.stream.watch.Terminator terminator)
        {
            base.open(terminator);
            found = false;
        }

        public override void append(Item item)
        {
            found = true;
            getNextOutputter().append(new StringValue(item.getUnicodeStringValue()));
        }

        public override void close()
        {
            if (!found)
            {
                getNextOutputter().append(StringValue.EMPTY_STRING);
            }
            getNextOutputter().close();
        }
    }
}
