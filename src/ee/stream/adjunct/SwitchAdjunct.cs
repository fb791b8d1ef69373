using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Singulink.Numerics;
using Microsoft.Extensions.Primitives;
using ICU4N.Globalization;
using ICU4N.Text;
using ICU4N.Util;


using Saxon.Ejava.util;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Dotnet;



using XmlProcessingException = Saxon.Hej.trans.XmlProcessingException;
using Saxon.Eej.ee.expr;
using Saxon.Eej.trans;
using Saxon.Eej.ee.optim;
using Saxon.Eej.ee.trace;
using Saxon.Eej.ee.trans;
using Saxon.Eej.ee.expr.collection;
using Saxon.Eej.ee.functions;
using Saxon.Eej.ee.functions.admin;
using Saxon.Eej.ee.functions.collection;
using Saxon.Eej.ee.functions.java;
using Saxon.Eej.ee.functions.math;
using Saxon.Eej.ee.instruct;
using Saxon.Eej.ee.jaxp;
using Saxon.Eej.ee.lib;
using Saxon.Eej.ee.req;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.sort;
using Saxon.Eej.ee.type;
using Saxon.Eej.ee.value;
using Saxon.Eej.ee.pattern;
using Saxon.Eej.ee.type.converters;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.adjunct;
namespace Saxon.Eej.ee.stream.adjunct {
/// <summary>
/// Supports streaming of the EE Switch instruction.
/// </summary>
public class SwitchAdjunct : TransmissionAdjunct {

	/// <summary>
	/// Caches one inversion per action operand so each consuming branch is inverted at most once,
	/// however often the watch is built.
	/// </summary>
	private IDictionary<Operand, Inversion> actionInversions;

	public override void setExpression(Expression expression) {
		base.setExpression(expression);
		// Sized from the number of cases; the table is recreated whenever the expression is
		// replaced, so cached inversions never outlive their expression.
		actionInversions = new Dictionary<Operand, Inversion>(((SwitchExpression)getExpression()).getCaseMap().Count);
	}

	/**
	 * Get an agency that will create a WatchManager for this expression.
	 * In this case all case conditions must have near-zero dependence on the stream,
	 * but that's already been checked and enforced.
	 * <p>For a grouping watch, selection criteria are ignored, and a period
	 * call back must be scheduled before anything can be matched</p>
	 *
	 * @param forGrouping true if setting up a grouping watch
	 * @return a WatchMaker for this expression, or null if there is none.
	 */

	/*@Nullable*/
	public override WatchMaker getWatchMaker(bool forGrouping) {
		SwitchExpression exp = (SwitchExpression)getExpression();
		return (watchManager, @out, context) => {
			// The output is opened here and then wrapped so that downstream opens are suppressed
			// and it is not opened twice.
			@out.open(new Terminator());
			@out = new NoOpenFeed(@out, context);
			Operand select;
			/*@Nullable*/
			AtomicValue key = (AtomicValue)exp.getSubjectExpression().evaluateItem(context);
			// An empty subject selects the otherwise branch, as does a key found in no case.
			if (key == null) {
				select = exp.getOtherwiseOperand();
			} else {
				// Keys are compared under the switch's collation and the implicit timezone,
				// matching how the case map was keyed.
				AtomicMatchKey amk = key.getXPathMatchKey(exp.getCollation(), context.getImplicitTimezone());
				IDictionary<AtomicMatchKey, int> map = exp.getCaseMap();
				if (map.ContainsKey(amk)) {
					select = exp.getAction(MapUtils.Get (map, amk));
				} else {
					select = exp.getOtherwiseOperand();
				}
			}
			Expression selectedAction = select.getChildExpression();
			// Only a consuming branch needs a watch over the stream; any other branch is evaluated
			// eagerly now.
			if (Streamability.getSweep(selectedAction) == Sweep.CONSUMING) {
				Inversion inv = MapUtils.Get(actionInversions, select);
				if (inv == null) {
					inv = Inversion.invertExpression(selectedAction, forGrouping);
					MapUtils.Put(actionInversions, select, inv);
				}
				return inv.getWatch(watchManager, @out, context);
			} else {
				// Note, we don't need a watch in this case; we just send everything
				SequenceTool.supply(selectedAction.iterate(context), it => @out.append(it));
				// The error-type node test matches no node, so this trigger only keeps the watch
				// structure; the opaque filter passes nothing more.
				return new Trigger(new NodeTestPattern(ErrorType.getInstance()),
							new FilteringFeed(watchManager, @out, context, FilteringFeed.OpaqueFilter),
							context);
			}
		};
	}

	public override Trigger makeTransmissionFlow(WatchManager watchManager,
											  Expression exp, ItemFeed @out, XPathContext context)  {
		WatchMaker wm = getWatchMaker(false);
		if (wm != null) {
			return wm(watchManager, @out, context);
		} else {
			// Reached only if a subclass watch maker returns null; this class always returns one.
			throw new XPathException("Choose expression too complex for streaming", "XTSE3430");
		}
	}

	/**
	 * Get an ItemFeed that does the filtering
	 *
	 * @param watchManager the WatchManager established by the Controller
	 * @param out          the ItemFeed to which matching items will be written
	 * @param context      The dynamic evaluation context
	 * @return the constructed ItemFeed
	 * @throws net.sf.saxon.trans.XPathException if this is a streaming error
	 */
	public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
		// Delegates to the default feed for the main operand (-1).
		return getFeedMaker(-1).makeItemFeed(watchManager, @out, context);
	}


}

}
