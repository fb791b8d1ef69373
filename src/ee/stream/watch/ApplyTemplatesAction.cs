using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.trans;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// Applies the template rules of a streamable mode to streamed nodes: this is the feed of
    /// xsl:apply-templates (and of the initial mode) under streaming. For a selected document or
    /// element node the matching template's inverted body is registered as a watch anchored at the
    /// node, so the body is evaluated as the node's subtree streams past; where no template matches,
    /// templates are applied in the same way to the node's children. Other nodes, and items, are
    /// available whole, so their template is simply applied.
    /// </summary>
    public class ApplyTemplatesAction : ItemFeed
    {
        private Component mode;
        private WatchManager watchManager;
        private ParameterSet actualParams;
        private ParameterSet tunnelParams;
        private XPathContextMajor localContext;
        private ManualIterator manual;

        public ApplyTemplatesAction(Expression expression, ItemFeed result, XPathContext context)
            : base(expression, result, context)
        {
        }

        public void setMode(Component mode)
        {
            this.mode = mode;
        }

        public Component getMode()
        {
            return mode;
        }

        public void setWatchManager(WatchManager watchManager)
        {
            this.watchManager = watchManager;
        }

        public void setActualParams(ParameterSet actualParams)
        {
            this.actualParams = actualParams;
        }

        public void setTunnelParams(ParameterSet tunnelParams)
        {
            this.tunnelParams = tunnelParams;
        }

        /// <summary>The context whose focus is the node or item being processed.</summary>
        public XPathContextMajor getLocalContext()
        {
            if (localContext == null)
            {
                localContext = getContext().newContext();
                manual = new ManualIterator();
                localContext.setCurrentIterator(manual);
            }
            return localContext;
        }

        /// <summary>The template rule for a node, or null if none of the mode's rules matches.</summary>
        protected internal virtual Rule getRule(FleetingNode node)
        {
            return ((Mode)getMode().getActor()).getRule(node, getLocalContext());
        }

        public override void open(Terminator terminator)
        {
            base.open(terminator);
            getLocalContext();
        }

        private XPathContextMajor makeTemplateContext(Item item)
        {
            XPathContextMajor local = getLocalContext();
            manual.setContextItem(item);
            manual.incrementPosition();
            XPathContextMajor c = local.newContext();
            c.setCurrentIterator(new ManualIterator(item, manual.position()));
            c.setCurrentMode(mode as Component.M);
            c.setCurrentComponent(mode);
            c.setLocalParameters(actualParams ?? new ParameterSet(0));
            c.setTunnelParameters(tunnelParams ?? new ParameterSet(0));
            c.setCurrentMergeGroupIterator(null);
            return c;
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            XPathContextMajor c = makeTemplateContext(node);
            Rule rule = getRule(node);
            ItemFeed output = new EnclosedFeed(getResultFeed(), c);
            Watch watch;
            if (rule == null)
            {
                // No template matches: templates are applied to the children in the same mode.
                ApplyTemplatesAction children = new ApplyTemplatesAction(getExpression(), output, c);
                children.setMode(mode);
                children.setWatchManager(watchManager);
                children.setActualParams(actualParams);
                children.setTunnelParams(tunnelParams);
                Pattern childPattern = new AncestorQualifiedPattern(
                    new NodeTestPattern(AnyNodeTest.getInstance()), AnchorPattern.getInstance(), AxisInfo.PARENT);
                watch = new Trigger(childPattern, children, c);
            }
            else
            {
                TemplateRule template = (TemplateRule)rule.getAction();
                if (!(template is TemplateRuleEE))
                {
                    throw new XPathException("Template rule for " + node.toShortString() + " cannot be streamed", "XTSE3430");
                }
                template.initialize();
                c.openStackFrame(template.getStackFrameMap());
                c.setCurrentTemplateRule(rule);
                watch = ((TemplateRuleEE)template).getInversion().getWatch(watchManager, output, c);
            }
            watch.setPipelineConfiguration(getPipelineConfiguration());
            watch.setAnchorNode(node);
            // Added while the node is being started, so the watch is told about the node itself.
            watchManager.addWatch(watch, true);
            return null;
        }

        public override void endSelectedParentNode(Location locationId)
        {
        }

        /// <summary>A node other than a document or element node, or any other item.</summary>
        public override void append(Item item)
        {
            XPathContextMajor c = makeTemplateContext(item);
            Mode m = (Mode)getMode().getActor();
            Rule rule = item is FleetingNode ? getRule((FleetingNode)item) : m.getRule(item, c);
            Outputter output = new ComplexContentOutputter(new StreamingSequenceWriter(getPipelineConfiguration(), getNextOutputter()));
            if (rule == null)
            {
                m.getBuiltInRuleSet().process(item, actualParams, tunnelParams, output, c, Loc.NONE);
            }
            else
            {
                TemplateRule template = (TemplateRule)rule.getAction();
                template.initialize();
                c.openStackFrame(template.getStackFrameMap());
                c.setCurrentTemplateRule(rule);
                template.apply(output, c);
            }
        }
    }
}
