using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// Evaluates xsl:iterate under streaming: it is given the items (and streamed nodes) selected by
    /// the select expression, one after the other. When opened, the xsl:param elements are evaluated,
    /// which gives the parameters their initial values in the local variable slots of the stack frame.
    /// For each item the action is evaluated with that item as the context item and with the current
    /// parameter values; an xsl:next-iteration in the action sets the values for the next item (in the
    /// shared stack frame, see NextIterationFeed). A motionless action is evaluated at once; a consuming
    /// action is inverted, and its watch is anchored at the node, so that it reads the node's subtree
    /// as it streams past. When all items have been processed, xsl:on-completion is evaluated with the
    /// final parameter values. Once the watch has been terminated no further item is processed and
    /// on-completion is not evaluated.
    /// </summary>
    public class IterateAction : ItemFeed
    {
        private readonly WatchManager watchManager;
        private readonly IterateInstr iterate;
        private Inversion inversion;
        private XPathContextMajor iterationContext;
        private int position;

        public IterateAction(WatchManager watchManager, Expression iterate, ItemFeed result, XPathContext context)
            : base(iterate, result, context)
        {
            this.watchManager = watchManager;
            this.iterate = (IterateInstr)iterate;
            // Used as the feed of another expression, no inversion is supplied: a consuming action
            // is then inverted here.
            Expression action = this.iterate.getActionExpression();
            inversion = Streamability.getSweep(action) == Sweep.CONSUMING
                ? Inversion.invertExpression(action, false)
                : null;
        }

        /// <summary>
        /// Sets the inversion of the action, or null when the action is motionless and is evaluated
        /// directly for each item.
        /// </summary>
        public void setInversion(Inversion inversion)
        {
            this.inversion = inversion;
        }

        public override void open(Terminator terminator)
        {
            base.open(terminator);
            position = 0;
            // The parameters live in the stack frame of the containing construct, which the
            // new context shares, as do the contexts made from it for each item.
            iterationContext = getContext().newContext();
            Expression initially = iterate.getInitiallyExp();
            if (initially != null)
            {
                try
                {
                    processItems(initially.iterate(iterationContext), getNextOutputter());
                }
                catch (XPathException e)
                {
                    dynamicError(e);
                }
            }
        }

        /// <summary>True when the watch has been terminated, so that no more input is wanted.</summary>
        private bool isTerminated()
        {
            Terminator terminator = getTerminator();
            return terminator != null && terminator.isTerminated();
        }

        private XPathContextMajor focusOn(Item item)
        {
            XPathContextMajor c = iterationContext.newContext();
            c.setCurrentIterator(new ManualIterator(item, ++position));
            return c;
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            if (hasFailed() || isTerminated())
            {
                return null;
            }
            XPathContextMajor c = focusOn(node);
            if (inversion == null)
            {
                evaluate(c);
            }
            else
            {
                Trigger watch = inversion.getWatch(watchManager, new EnclosedFeed(getResultFeed(), c), c);
                watch.setPipelineConfiguration(getPipelineConfiguration());
                watch.setAnchorNode(node);
                // Added while the node is being started, so the watch is told about the node too.
                // It is closed when the node ends, before the next item arrives, so the parameter
                // values set by its xsl:next-iteration are in place for the next item.
                watchManager.addWatch(watch, true);
            }
            return null;
        }

        public override void endSelectedParentNode(Location locationId)
        {
        }

        /// <summary>A node other than a document or element node, or any other item.</summary>
        public override void append(Item item)
        {
            if (!hasFailed() && !isTerminated())
            {
                evaluate(focusOn(item));
            }
        }

        private void evaluate(XPathContext c)
        {
            try
            {
                processItems(iterate.getActionExpression().iterate(c), getNextOutputter());
            }
            catch (XPathException e)
            {
                dynamicError(e);
            }
        }

        /// <summary>All items have been processed: xsl:on-completion is evaluated, then the result is closed.</summary>
        public override void close()
        {
            Expression onCompletion = iterate.getOnCompletion();
            if (onCompletion != null && iterationContext != null && !hasFailed() && !isTerminated())
            {
                try
                {
                    processItems(onCompletion.iterate(iterationContext), getNextOutputter());
                }
                catch (XPathException e)
                {
                    dynamicError(e);
                }
            }
            base.close();
        }
    }
}
