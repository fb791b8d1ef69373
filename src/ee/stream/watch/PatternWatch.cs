using Saxon.Eej.ee.stream.om;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// A watch whose nodes of interest are those matching a pattern, taken relative to the watch's
    /// anchor node.
    /// </summary>
    public abstract class PatternWatch : AbstractWatch, Watch
    {
        private Pattern selection;
        private NodeInfo anchor;

        public void setSelection(Pattern selection)
        {
            this.selection = selection;
        }

        public virtual Pattern getSelection()
        {
            return selection;
        }

        public virtual NodeInfo getAnchorNode()
        {
            return anchor;
        }

        public virtual void setAnchorNode(NodeInfo anchor)
        {
            this.anchor = anchor;
        }

        public abstract Receiver startSelectedParentNode(FleetingParentNode node, Location locationId);

        public abstract void endSelectedParentNode(Location locationId);
    }
}
