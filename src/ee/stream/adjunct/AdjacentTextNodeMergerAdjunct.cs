/*
 * Merges runs of adjacent text nodes in a streamed item sequence. MergingFeed collects the text of
 * consecutive text items in pendingText and emits it as a single text node when a non-text item,
 * the start of a selected parent node, or close arrives; every other item is passed on unchanged.
 */
using System.Text;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree.util;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for the merging of adjacent text nodes in constructed content: consecutive
    /// text nodes are joined into one text node, zero-length ones are dropped, and everything else
    /// passes through unchanged.
    /// </summary>
    public class AdjacentTextNodeMergerAdjunct : TransmissionAdjunct
    {
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed outputItemFeed, XPathContext context)
        {
            return new MergingFeed(outputItemFeed, context);
        }

        private sealed class MergingFeed : ItemFeed
        {
            private readonly StringBuilder pendingText = new StringBuilder();

            public MergingFeed(ItemFeed result, XPathContext context) : base(result, context)
            {
            }

            private void flush()
            {
                // An empty buffer emits nothing, which is how zero-length text, or a run of only
                // empty text nodes, disappears.
                if (pendingText.Length > 0)
                {
                    Orphan text = new Orphan(getConfiguration());
                    text.setNodeKind(Saxon.Hej.type.Type.TEXT);
                    text.setStringValue(StringView.tidy(pendingText.ToString()));
                    // The buffer is cleared after its text is copied, so the next run starts
                    // empty. For example, text items "ab", "" and "c" give one node "abc".
                    pendingText.Clear();
                    getNextOutputter().append(text);
                }
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                // The buffered text is flushed before the parent node starts, so it reaches the
                // output ahead of the node, as it did in the input.
                flush();
                return getResultFeed().startSelectedParentNode(node, locationId);
            }

            public override void endSelectedParentNode(Location locationId)
            {
                getResultFeed().endSelectedParentNode(locationId);
            }

            public override void append(Item item)
            {
                if (AdjacentTextNodeMerger.isTextNode(item))
                {
                    // Only the string value is kept; the text node item itself is not forwarded.
                    pendingText.Append(item.getUnicodeStringValue().ToString());
                }
                else
                {
                    flush();
                    getNextOutputter().append(item);
                }
            }

            public override void close()
            {
                // Text still buffered at the end of the sequence is emitted before the downstream
                // feed is closed.
                flush();
                getNextOutputter().close();
            }
        }
    }
}
