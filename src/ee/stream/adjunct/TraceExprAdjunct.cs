/*
 * Lets trace expressions and component tracers be evaluated in a stream by placing a pass-through
 * feed in the pipeline of their first operand. The feed forwards every item and every selected
 * parent node unchanged. When the controller is tracing, it brackets each of these with enter and
 * leave calls on the trace listener, so a parent node's whole content falls inside one traced
 * span.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
/// Adjunct supporting trace expressions and component tracers
/// </summary>
public class TraceExprAdjunct : TransmissionAdjunct, FeedMaker {

	/**
	 * Get an agency (for example a FeedMaker, or PushPolicyMaker) that prepares the evaluation strategy for a streamable operand
	 * of the instruction.
	 *
	 * @param arg the argument number, 0..n, counting only the argument declared to be consuming
	 * @return an agency for preparing the push mechanism for that argument.
	 */
	public override FeedMaker getFeedMaker(int arg) {
		// Only operand 0 is fed through a TraceFeed; any other operand is handled by the inherited
		// feed-maker logic.
		return arg == 0 ? this : base.getFeedMaker(arg);
	}

	// non-streaming mode
	/*@Nullable*/
	public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
		return new TraceFeed(getExpression(), @out, context);
	}

	private class TraceFeed : ItemFeed {

		/// <summary>
		/// Set in open from the wrapped child of the trace construct, and reported to the listener
		/// on every event.
		/// </summary>
		internal Saxon.Hej.trace.Traceable info;
		/// <summary>
		/// Left null when the controller is not tracing. Each enter and leave call checks it, so
		/// the feed then acts as a plain pass-through.
		/// </summary>
		internal Saxon.Hej.lib.TraceListener listener;

		internal TraceFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context) {}

		/// <summary>
		/// Must run before any item or node arrives, because it sets info and listener. Any
		/// expression other than a TraceExpression or ComponentTracer is rejected with
		/// IllegalStateException.
		/// </summary>
		public override void open(Terminator terminator) {
			base.open(terminator);
			Expression contained = getExpression();
			if (contained is TraceExpression) {
				info = ((TraceExpression)contained).getChild();
			} else if (contained is ComponentTracer) {
				info = ((ComponentTracer)contained).getChild();
			} else {
				throw new IllegalStateException();
			}
			if (getContext().getController().isTracing()) {
				listener = getContext().getController().getTraceListener();
			}
		}

		/// <summary>
		/// Each item gets its own enter/leave pair around the forwarding call, with a new empty
		/// property map passed on enter.
		/// </summary>
		public override void append(Item item) {
			if (listener != null) {
				listener.enter(info, new Dictionary<string, object>(), getContext());
			}
			getNextOutputter().append(item);
			if (listener != null) {
				listener.leave(info);
			}
			
		}

		/// <summary>
		/// Only enter is called here; the matching leave comes in endSelectedParentNode, after all
		/// the node's content has passed through.
		/// </summary>
		public override Saxon.Hej.@event.Receiver startSelectedParentNode(FleetingParentNode node, Saxon.Hej.s9api.Location locationId) {
			if (listener != null) {
				listener.enter(info, new Dictionary<string, object>(), getContext());
			}
			return getResultFeed().startSelectedParentNode(node, locationId);
		}

		public override void endSelectedParentNode(Saxon.Hej.s9api.Location locationId) {
			if (listener != null) {
				listener.leave(info);
			}
			getResultFeed().endSelectedParentNode(locationId);
		}

	}
}


}
