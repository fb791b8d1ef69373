using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// An item feed evaluates one expression in push mode: it is sent the items (and the events of
    /// streamed nodes) of the expression's streamed operand, and sends the expression's result on to
    /// the next outputter, normally the item feed of the containing expression. Unless a subclass
    /// says otherwise, every event and item is passed on unchanged.
    /// </summary>
    public abstract class ItemFeed : ProxyOutputter
    {
        private readonly ItemFeed result;
        private readonly XPathContext context;
        private Expression expression;
        private Terminator terminator;
        private bool failed;

        /// <summary>A feed whose result goes to the feed of the containing expression.</summary>
        public ItemFeed(ItemFeed result, XPathContext context) : base(result)
        {
            this.result = result;
            this.context = context;
            initPipelineConfiguration();
        }

        /// <summary>A feed for the given expression whose result goes to the given feed.</summary>
        public ItemFeed(Expression exp, ItemFeed result, XPathContext context) : this(result, context)
        {
            expression = exp;
        }

        /// <summary>
        /// A feed whose result goes to an ordinary outputter rather than to another feed. The third
        /// argument only tells this constructor apart from the one taking an item feed.
        /// </summary>
        public ItemFeed(Outputter next, XPathContext context, bool toOutputter) : base(next)
        {
            result = next as ItemFeed;
            this.context = context;
            initPipelineConfiguration();
        }

        private void initPipelineConfiguration()
        {
            if (getPipelineConfiguration() == null && context != null && context.getController() != null)
            {
                setPipelineConfiguration(context.getController().makePipelineConfiguration());
            }
        }

        public virtual void setExpression(Expression exp)
        {
            expression = exp;
        }

        public Expression getExpression()
        {
            return expression;
        }

        public XPathContext getContext()
        {
            return context;
        }

        /// <summary>The feed of the containing expression, or null if results go to a plain outputter.</summary>
        public virtual ItemFeed getResultFeed()
        {
            return result;
        }

        /// <summary>
        /// The terminator given to open(); a feed that was not itself opened uses that of its result feed.
        /// </summary>
        public Terminator getTerminator()
        {
            if (terminator == null && result != null && result != this)
            {
                return result.getTerminator();
            }
            return terminator;
        }

        /// <summary>
        /// Starts the evaluation: the terminator can be used to say that no more input is needed.
        /// The result feed is opened too.
        /// </summary>
        public virtual void open(Terminator terminator)
        {
            this.terminator = terminator;
            if (result != null)
            {
                result.open(terminator);
            }
        }

        /// <summary>
        /// A streamed document or element node selected for this feed starts. The returned receiver
        /// is sent the node's own start and end events and the events of its whole subtree; by
        /// default that is this feed itself.
        /// </summary>
        public virtual Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            return this;
        }

        /// <summary>The selected node whose start was last notified ends.</summary>
        public virtual void endSelectedParentNode(Location locationId)
        {
        }

        public virtual bool hasFailed()
        {
            return failed;
        }

        public virtual void setHasFailed()
        {
            failed = true;
        }

        /// <summary>
        /// Reports a dynamic error found during streamed evaluation. The feed is marked as failed and
        /// the error is passed to the feed of the containing expression (which may catch it, as
        /// xsl:try does); when there is none, it is thrown.
        /// </summary>
        public virtual void dynamicError(XPathException error)
        {
            if (expression != null)
            {
                error.maybeSetLocation(expression.getLocation());
            }
            if (context != null)
            {
                error.maybeSetContext(context);
            }
            setHasFailed();
            if (result != null && result != this)
            {
                result.dynamicError(error);
            }
            else
            {
                throw error;
            }
        }

        /// <summary>Appends every item of the iterator to the outputter.</summary>
        public static void processItems(SequenceIterator iter, Outputter outputter)
        {
            Item item;
            while ((item = iter.next()) != null)
            {
                outputter.append(item);
            }
        }
    }
}
