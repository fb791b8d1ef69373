using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// A trigger is the watch at the bottom of a streamed evaluation: it hands every node that its
    /// pattern selects to an item feed (its action), which performs the evaluation.
    /// </summary>
    public class Trigger : PatternWatch
    {
        private readonly ItemFeed action;
        private readonly XPathContext context;
        private bool matchCurrentGroup;

        public Trigger(Pattern selection, ItemFeed action, XPathContext context)
        {
            setSelection(selection);
            this.action = action;
            this.context = context;
            if (action != null && action.getPipelineConfiguration() != null)
            {
                setPipelineConfiguration(action.getPipelineConfiguration());
            }
        }

        /// <summary>The feed to which the selected nodes are handed.</summary>
        public ItemFeed getAction()
        {
            return action;
        }

        /// <summary>
        /// Says that the trigger is the control of a grouping construct, whose selection is the
        /// whole current group.
        /// </summary>
        public void setMatchCurrentGroup(bool match)
        {
            matchCurrentGroup = match;
        }

        public override void open(Terminator terminator)
        {
            action.open(terminator);
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            return action.startSelectedParentNode(node, locationId);
        }

        public override void endSelectedParentNode(Location locationId)
        {
            action.endSelectedParentNode(locationId);
        }

        public override void processItem(Item item)
        {
            action.append(item);
        }

        public override void close()
        {
            action.close();
        }

        public override string ToString()
        {
            return "Trigger(" + getSelection() + ")";
        }
    }
}
