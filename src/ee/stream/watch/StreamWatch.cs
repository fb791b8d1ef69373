using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// The watch that runs a streamed body (of xsl:source-document, xsl:merge-source or a streamed
    /// query) over a streamed document. When the document node starts it becomes the context item,
    /// the inverted body is turned into its trigger, with the body's results going to the watch
    /// manager's outputter, and from then on this watch selects what the trigger selects and passes
    /// every notification on to it.
    /// </summary>
    public class StreamWatch : PatternWatch
    {
        private static readonly Pattern DOCUMENT_PATTERN = new NodeTestPattern(NodeKindTest.DOCUMENT);

        private readonly Inversion inversion;
        private readonly WatchManager watchManager;
        private readonly XPathContext context;
        private Terminator terminator;
        private Trigger trigger;

        /// <summary>Whether the document node was passed on to the trigger.</summary>
        private bool documentSelected;

        public StreamWatch(Inversion inversion, WatchManager watchManager, XPathContext context)
        {
            this.inversion = inversion;
            this.watchManager = watchManager;
            this.context = context;
            setPipelineConfiguration(watchManager.getPipelineConfiguration());
        }

        public override Pattern getSelection()
        {
            return trigger == null ? DOCUMENT_PATTERN : trigger.getSelection();
        }

        public override void open(Terminator terminator)
        {
            this.terminator = terminator;
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            if (trigger == null)
            {
                // The document node: it is the context item of the body.
                context.setCurrentIterator(new ManualIterator(node));
                ItemFeed output = new DecomposingFeed(watchManager.getOutputter(), context);
                trigger = inversion.getWatch(watchManager, output, context);
                if (trigger.getPipelineConfiguration() == null)
                {
                    trigger.setPipelineConfiguration(getPipelineConfiguration());
                }
                trigger.setAnchorNode(node);
                trigger.open(terminator);
                Pattern selection = trigger.getSelection();
                documentSelected = selection == null || selection.matchesBeneathAnchor(node, node, context);
                return documentSelected ? trigger.startSelectedParentNode(node, locationId) : null;
            }
            return trigger.startSelectedParentNode(node, locationId);
        }

        public override void endSelectedParentNode(Location locationId)
        {
            if (trigger != null && (documentSelected || !(watchManager.getDepth() == 1)))
            {
                trigger.endSelectedParentNode(locationId);
            }
        }

        public override void processItem(Item item)
        {
            if (trigger != null)
            {
                trigger.processItem(item);
            }
        }

        public override void close()
        {
            if (trigger != null)
            {
                trigger.close();
            }
        }
    }
}
