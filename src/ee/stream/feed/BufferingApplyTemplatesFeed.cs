/*
 * Applies templates to a whole sequence at once. append only collects items; close builds a single
 * major context whose focus runs over the collected list, then sends each item to its matching
 * template rule or to the built-in rules, with output going to the next outputter.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.om;
using Saxon.Ejava.lang;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.trans.rules;
using Saxon.Hej.tree.iter;
using Saxon.Hej.trans;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream.feed
{
	public class BufferingApplyTemplatesFeed : ItemFeed
	{
		private readonly Component.M targetMode;

		private readonly IList<Item> inputValue = new System.Collections.Generic.List<Item
			>(4);

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public BufferingApplyTemplatesFeed(ApplyTemplates expr, ItemFeed result, XPathContext
			 context) : base(expr, result, context)
		{
			targetMode = expr.getTargetMode(context);
		}

		public override void append(Item item)
		{
			// Nothing is output before close; items are kept in the order they arrive.
			inputValue.Add(item);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void close()
		{
			XPathContextMajor majorContext = getContext().newContext();
			// Tracking focus over the complete buffered list gives templates the focus of the
			// whole sequence rather than one item at a time.
			majorContext.trackFocus(new ListIterator.Of<Item>(inputValue));
			// Parameters are evaluated once here and shared by every item.
			ParameterSet pars = Instruction.assembleParams(getContext(), ((ApplyTemplates)getExpression
				()).getActualParams());
			ParameterSet tunnelPars = Instruction.assembleTunnelParams(getContext(), ((ApplyTemplates
				)getExpression()).getTunnelParams());
			majorContext.setCurrentMode(targetMode);
			majorContext.setCurrentComponent(targetMode);
			majorContext.setLocalParameters(pars);
			majorContext.setTunnelParameters(tunnelPars);
			majorContext.setCurrentMergeGroupIterator(null);
			Outputter newOut = new ComplexContentOutputter(new StreamingSequenceWriter(getPipelineConfiguration
				(), getNextOutputter()));
			Mode mode = targetMode.getActor();
			FocusIterator iterator = majorContext.getCurrentIterator();
			for (Item item; (item = iterator.next()) != null; )
			{
				Rule rule = mode.getRule(item, majorContext);
				if (rule == null)
				{
					mode.getBuiltInRuleSet().process(item, pars, tunnelPars, newOut, majorContext, Loc.NONE
						);
				}
				else
				{
					TemplateRule template = (TemplateRule)rule.getAction();
					template.initialize();
					// The same major context is reused for every item, so each one opens a fresh
					// stack frame before its template runs.
					majorContext.openStackFrame(template.getStackFrameMap());
					majorContext.setCurrentTemplateRule(rule);
					template.apply(newOut, majorContext);
				}
			}
		}
	}
}
