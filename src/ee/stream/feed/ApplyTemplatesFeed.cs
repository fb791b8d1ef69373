/*
 * Applies templates to each item as it streams in, without buffering. Every appended item gets its
 * own major context in the target mode and is handed either to the matching template rule or to
 * the mode's built-in rule set, with output going to the next outputter.
 */
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.tree.iter;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream.feed
{
	public class ApplyTemplatesFeed : ItemFeed
	{
		private readonly XPathContext localContext;

		private readonly ManualIterator manual;

		private readonly Component.M targetMode;

		public ApplyTemplatesFeed(ApplyTemplates expr, ItemFeed result, XPathContext context
			) : base(expr, result, context)
		{
			localContext = context.newMinorContext();
			manual = new ManualIterator();
			localContext.setCurrentIterator(manual);
			targetMode = expr.getTargetMode(context);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void append(Item item)
		{
			manual.setContextItem(item);
			// The shared manual iterator advances once per item, so position() counts items across
			// successive calls.
			manual.incrementPosition();
			// Parameters are evaluated afresh for each item, in the minor context that holds the
			// current focus.
			ParameterSet pars = Instruction.assembleParams(localContext, ((ApplyTemplates)getExpression
				()).getActualParams());
			ParameterSet tunnelPars = Instruction.assembleTunnelParams(localContext, ((ApplyTemplates
				)getExpression()).getTunnelParams());
			XPathContextMajor c = localContext.newContext();
			c.setCurrentIterator(manual);
			c.setCurrentMode(targetMode);
			c.setCurrentComponent(targetMode);
			c.setLocalParameters(pars);
			c.setTunnelParameters(tunnelPars);
			// push a null merge group iterator
			c.setCurrentMergeGroupIterator(null);
			Outputter newOut = new ComplexContentOutputter(new StreamingSequenceWriter(getPipelineConfiguration
				(), getNextOutputter()));
			Mode mode = targetMode.getActor();
			Rule rule = mode.getRule(item, c);
			if (rule == null)
			{
				BuiltInRuleSet builtInRuleSet = mode.getBuiltInRuleSet();
				builtInRuleSet.process(item, pars, tunnelPars, newOut, c, Loc
					.NONE);
			}
			else
			{
				TemplateRule template = (TemplateRule)rule.getAction();
				template.initialize();
				// The stack frame is built from this template's own frame map and opened on c
				// before the template runs in c.
				c.openStackFrame(template.getStackFrameMap());
				c.setCurrentTemplateRule(rule);
				template.apply(newOut, c);
			}
		}
	}
}
