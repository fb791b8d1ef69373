using System;
using System.Collections.Generic;
using Saxon.Eej.ee.stream.adjunct;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.pattern;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.stream
{
	/// <summary>
	/// An inversion - that is, the result of inverting an expression tree for streaming purposes. The public
	/// interface of this class is used externally; a separate class is used internally to incrementally construct
	/// the inversion, avoiding the need to copy Inversion instances.
	/// </summary>
	public class Inversion
	{

		/// <summary>
		/// Ordered innermost first: append adds the outermost step, prepend the innermost, and
		/// explain walks the list backwards.
		/// </summary>
		private readonly IList<PushAction> route = new List<PushAction>();

		public class PushAction
		{
			public Expression expression;
			public int streamingChildSequence;
			public StreamingAdjunct adjunct;
			/// <summary>
			/// Only 8 and 16 are valid; getWatch throws on any other value.
			/// </summary>
			public int pushMethod;  // 16 = itemFeed or 8 = watch
			public FeedMaker feedMaker;
			public WatchMaker watchMaker;

			public Expression getExpression()
			{
				return expression;
			}
		}

		public static Inversion invertExpression(Expression exp, bool forGrouping)
		{
			// The result is cached on the expression, so a second call returns the same instance
			// whatever forGrouping is passed then.
			Inversion inversion = (Inversion)exp.getExtraProperty("inversion");
			if (inversion != null)
			{
				return inversion;
			}
			else
			{
				inversion = new Inversion();
				if (Streamability.getSweep(exp) == Sweep.CONSUMING)
				{
					PushAction first = makePushAction(exp, forGrouping);
					inversion.append(first);
					// A step that already has a watch maker ends the route; only item-feed steps
					// go on into their operands.
					if (first.watchMaker == null)
					{
						processChildExpressions(exp, first, inversion, forGrouping);
					}
					IList<PushAction> route = inversion.getRoute();
					// A valid route must end in a watch step (8), since getWatch only returns from
					// a watch step.
					if (route[route.Count - 1].pushMethod != 8)
					{
						XPathException err = new XPathException(
								"No streamable path found in expression " + exp.toShortString(),
								"SXST0060");
						err.setLocator(exp.getLocation());
						throw err;
					}
				}
				else if (Streamability.getSweep(exp) == Sweep.MOTIONLESS)
				{
					// A new inversion's route is always empty here, so a motionless expression
					// gets exactly one watch step, evaluated by a MotionlessFeed anchored on the
					// context.
					if (inversion.getRoute().Count == 0)
					{
						inversion.append(new PushAction
						{
							watchMaker = (watchManager, @out, context) =>
							{
								var feed = new MotionlessFeed(exp, @out, context);
								return new Trigger(AnchorPattern.getInstance(), feed, context);
							},
							pushMethod = 8,
							expression = Literal.makeEmptySequence()
						});
					}
				}
				else
				{
					throw new IllegalStateException();
				}

				exp.setExtraProperty("inversion", inversion);
				return inversion;
			}
		}

		/**
		 * An expression tree is a candidate for inversion if one operand is "same focus" and "consuming".
		 * This method works through those operands that are same focus, invoking the rest of the inversion
		 * machinery on these operands; then when it finds the operand that is consuming, it tails off back to
		 * the outer inversion code, adding a new PushRoute step. In essence, each step becomes a nested
		 * hash tree (though actually it's implemented as a linked list) navigable
		 * from outermost expression to inner.
		 *
		 * @param parent             the expression we're looking at
		 * @param parentAction       repository for information used to drive the push evaluation of the parent expression.
		 *                           Note that this is absent in the case where the caller is processing arguments of a call,
		 *                           because in this case there might be multiple consuming arguments: it is present
		 *                           when this method recurses to process operands of a consuming expression.
		 * @param route              the inverted expression path so far
		 * @param forGrouping        true if constructing the control expression of
		 *                           xsl:for-each-group, in which case current-group() and current-grouping-key() are streamable
		 * @throws XPathException if inversion fails
		 */

		private static void processChildExpressions(Expression parent, PushAction parentAction,
				Inversion route, bool forGrouping)
		{
			int i = 0;
			Expression consumingOperand = null;
			// The index i counts every operand, including ones without the same focus, so it
			// matches the adjunct's feed-maker numbering.
			foreach (Operand o in parent.operands())
			{
				Expression child = o.getChildExpression();
				if (o.hasSameFocus())
				{
					Sweep sweep = Streamability.getSweep(child);
					if (sweep == Sweep.CONSUMING)
					{
						// Only one consuming same-focus operand is allowed, since one pass over
						// the input can only feed one descendant reader.
						if (consumingOperand != null)
						{
							XPathException xpe = new XPathException("Expression " +
									parent.getExpressionName() +
									" has more than one subexpression that reads descendants. The first is "
									+ consumingOperand + "; the second is " + child, "SXST0060");
							xpe.setLocator(parent.getLocation());
							throw xpe;
						}
						PushAction action = makePushAction(child, forGrouping);
						route.append(action);
						// The parent step is told which operand feeds it, so getWatch can build
						// the item feed for that operand.
						parentAction.feedMaker = parentAction.adjunct.getFeedMaker(i);
						parentAction.streamingChildSequence = i;
						if (action.watchMaker == null)
						{
							processChildExpressions(child, action, route, forGrouping);
						}
						consumingOperand = child;
					}
					else if (child is ContextItemExpression)
	    {
		    // Use CopyOf if we reach the context item expression. But we don't want to
		    // test the context item expression against itself.
		    PushAction action = new PushAction();
		    action.expression = child;
		    action.pushMethod = 8;
		    action.watchMaker = (watchManager, @out, context) =>
		    {
			    ItemFeed iter = new CopyOfFeed(watchManager, @out, context);
			    return new Trigger(AnchorPattern.getInstance(), iter, context);
		    };
		    route.append(action);
		    parentAction.feedMaker = parentAction.adjunct.getFeedMaker(i);
		    parentAction.streamingChildSequence = i;
	    }
					else if (sweep != Sweep.MOTIONLESS)
					{
						// Any same-focus operand that is not consuming, a context item, or
						// motionless is treated as an internal error.
						throw new IllegalStateException();
					}
				}
				i++;
			}
		}

		private static PushAction makePushAction(Expression exp, bool forGrouping)
		{
			Configuration config = exp.getConfiguration();
			// this may be a consuming sweep, or it may just be same context item (for example parent::*).
			Operand consumingOperand = Streamability.getConsumingOperand(exp);
			PushAction action = new PushAction();
			action.expression = exp;
			action.adjunct = StreamingAdjunct.makeStreamingAdjunct(config, exp);
			// Order matters: a dedicated watch maker takes priority over an item feed, and an
			// implicit copy is the last resort.
			action.watchMaker = action.adjunct.getWatchMaker(forGrouping);
			if (action.watchMaker != null)
			{
				exp.setEvaluationMethod(8);
				action.pushMethod = 8;
				return action;
			}
			else if (consumingOperand != null)
			{
				action.pushMethod = 16;
				exp.setEvaluationMethod(16);
				return action;
			}


			bool matchWholeGroup;
			IList<String> unmatched = new List<String>();
			// The fallback copies whatever the pattern selects, and warns unless grouping, where
			// the grouping key and current group are expected to be copied.
			Pattern selection = StreamingPatternMaker.makeStreamingPattern(exp, config, unmatched);
			if (selection != null) {
				if (!forGrouping) {
					// Note, for grouping, the control expression (i.e. the group key etc) is expected to be copied
					config.getLogger().warning(
							"** Warning: implicit copy generated for " + exp.toShortString() + " at line " +
							exp.getLocation().getLineNumber() + " **");
				}
				// Only current-group() inside a grouping control expression matches the whole
				// group.
				matchWholeGroup = exp is CurrentGroupCall && forGrouping;
				action.watchMaker = (watchManager, @out, context) =>
				{
					Trigger trigger = CopyOfFeed.getWatch(@out, selection, watchManager, context);
					trigger.setMatchCurrentGroup(matchWholeGroup);
					return trigger;
				};
				action.pushMethod = 8;
				return action;

			} else {
				throw new XPathException("No watch found for " + exp.toShortString());
			}
		}

		/**
		 * Make a copy of an inversion
		 * @return the copy
		 */

		public Inversion copy()
		{
			Inversion copy = new Inversion();
			// Only the list is new; the PushAction objects are shared with the source.
			ListUtils.AddAll(copy.route, route);
			return copy;
		}

		/**
		 * Append a new action to the inversion: this becomes the outermost action.
		 * @param action the action to be appended
		 */

		public void append(PushAction action)
		{
			route.Add(action);
		}

		/**
		 * Prepend an action to the inversion; this will be the innermost action. This is used
		 * for the first task, which is passed the result of applying the initial navigator to the supplied item
		 * @param action the task to be prepended
		 */

		public void prepend(PushAction action)
		{
			route.Insert(0, action);
		}

		/**
		 * Get the route, that is, the sequence of push steps from outermost to innermost
		 * @return a list of push actions in the right order
		 */

		public IList<PushAction> getRoute()
		{
			return route;
		}

		/**
		 * Push an item through the structure
		 *
		 * @param parentFeed   the place(s) to send the results
		 * @param context the XPath dynamic context
		 * @return the feed at this part of the route.
		 * @throws XPathException if streaming is not possible because the structure of the
		 *                        code is too complex: this should not happen because the checking logic is intended to spot
		 *                        all such cases
		 */

		public Trigger getWatch(
				// Saxon.Hej.trans.XPathException
				WatchManager watchManager, ItemFeed parentFeed,
				XPathContext context)
		{
			IList<PushAction> route = getRoute();
			foreach (PushAction action in route)
			{
				int method = action.pushMethod;
				FeedMaker feedMaker = action.feedMaker;
				Expression exp = action.getExpression();
				if (method == 16)
				{
					if (feedMaker == null)
					{
						XPathException err = new XPathException(
								"Streaming is not possible for " + exp.getExpressionName() + " expression. (No feedMaker available for item feed)", "SXST0060");
						err.setLocator(exp.getLocation());
						throw err;
					}
					// Each item-feed step wraps the feed built so far, so the feeds are nested
					// from the first step in the route outward.
					parentFeed = feedMaker.makeItemFeed(watchManager, parentFeed, context);
				}
				else if (method == 8)
				{
					WatchMaker watchMaker = action.watchMaker;
					if (watchMaker == null)
					{
						XPathException err = new XPathException(
								"Streaming is not possible for " + exp.getExpressionName() + "expression. (Internal error: watch action with no watch maker)", "SXST0060");
						err.setLocator(exp.getLocation());
						throw err;
					}
					// The first watch step builds the trigger and ends the walk; any later steps
					// are not used.
					return watchMaker(watchManager, parentFeed, context);
				}
				else
				{
					throw new IllegalStateException("unknown push method " + method);
				}
			}

			// Build a structure that selects all the nodes matching the whole route

			Pattern basePattern = new NodeTestPattern(ErrorType.getInstance());
			return new Trigger(basePattern, parentFeed, context);
		}

		public void explain(Saxon.Hej.Configuration config)
		{
			ExpressionPresenter presenter = new ExpressionPresenter(config);
			explain(presenter);
			presenter.close();
		}

		// Write out the route information as XML to a given presentation destination

		public void explain(ExpressionPresenter @out)
		{
			@out.startElement("streamingRoute");
			for (int i = route.Count - 1; i >= 0; i--)
			{
				PushAction step = route[i];
				@out.startSubsidiaryElement("expression");
				@out.emitAttribute("name", step.getExpression() == null ? "*unknown*" : step.getExpression().getExpressionName());
				@out.emitAttribute("method", getMethodName(step.pushMethod));
				@out.endSubsidiaryElement();
			}
			@out.endElement();
		}

		private String getMethodName(int pushMethod)
		{
			switch (pushMethod)
			{
				case 8:
					return "watch";
				case 16:
					return "itemFeed";
				default:
					return "" + pushMethod;
			}
		}
	}
}
