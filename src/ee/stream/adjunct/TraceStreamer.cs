/*
 * Streams calls to trace() by inserting a feed that reports each event it sees and then passes it
 * on unchanged. Open, every item, close, and the start and end of each selected document or
 * element node each produce a message. Each message is tagged with a per-feed sequence prefix, the
 * label argument and a phase name. Messages go to the trace listener when the controller is
 * tracing, otherwise to the trace-function logger if one is set.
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
/// Adjunct supporting trace() function calls
/// </summary>
public class TraceStreamer : TransmissionAdjunct, FeedMaker {

	/// <summary>
	/// Shared by every TraceFeed. Each constructor takes the current value and then increments it,
	/// so the first feed is tagged 0 and the next 1.
	/// </summary>
	public static int sequenceNr;

	/**
	 * Get an agency (for example a FeedMaker, or PushPolicyMaker) that prepares the evaluation strategy for a streamable operand
	 * of the instruction.
	 *
	 * @param arg the argument number, 0..n, counting only the argument declared to be consuming
	 * @return an agency for preparing the push mechanism for that argument.
	 */
	public override FeedMaker getFeedMaker(int arg) {
		// Operand 0 goes through the TraceFeed; other operands use the inherited logic.
		return arg == 0 ? this : base.getFeedMaker(arg);
	}

	// non-streaming mode
	/*@Nullable*/
	public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
		return new TraceFeed((SystemFunctionCall)getExpression(), @out, context);
	}

	private class TraceFeed : ItemFeed {

		string label = null;
		string seq;
		/// <summary>
		/// Holds the parent nodes that have started but not yet ended. endSelectedParentNode
		/// receives only a location, so it must pop the node to learn whether it was a document or
		/// an element.
		/// </summary>
		private Stack<FleetingParentNode> stack;

		public TraceFeed(SystemFunctionCall exp, ItemFeed result, XPathContext context) : base(exp, result, context) {
			seq = "trace " + (sequenceNr++) + ": ";
			stack = new Stack<FleetingParentNode>();
		}

		public override void open(Terminator terminator) {
			base.open(terminator);
			SystemFunctionCall sfc = (SystemFunctionCall)getExpression();
			Trace fn = (Trace)sfc.getTargetFunction();

			// The label is the string value of the second argument, evaluated once when the feed
			// opens, so it is set before the first emit.
			label = sfc.getArg(1).evaluateItem(getContext()).getStringValue();
			emit("open", null);
		}

		public override void append(Item item) {
			emit("item", item);
			getNextOutputter().append(item);
		}

		public override void close() {
			// The close message is written before the close is passed downstream.
			emit("close", null);
			getNextOutputter().close();
		}

		public override Saxon.Hej.@event.Receiver startSelectedParentNode(FleetingParentNode node, Saxon.Hej.s9api.Location locationId) {
			if (node.getNodeKind() == Saxon.Hej.type.Type.DOCUMENT) {
				emit("startDocument", node);
			} else {
				emit("startElement", node);
			}
			stack.Push(node);
			return getResultFeed().startSelectedParentNode(node, locationId);
		}

		public override void endSelectedParentNode(Saxon.Hej.s9api.Location locationId) {
			FleetingParentNode node = stack.Pop();
			if (node.getNodeKind() == Saxon.Hej.type.Type.DOCUMENT) {
				emit("endDocument", node);
			} else {
				emit("endElement", node);
			}
			getResultFeed().endSelectedParentNode(locationId);
		}

		private void emit(string phase, Item val) {
			// For example, prefix "trace 0: ", label "x" and phase "item" give "trace 0: x: item".
			string completeLabel = seq + label + ": " + phase;
			Controller controller = getContext().getController();
			// The listener takes precedence over the logger. When tracing is off and no logger is
			// set, the message is dropped, but the calling method still forwards the event.
			if (controller.isTracing()) {
				Trace fn = (Trace)((SystemFunctionCall)getExpression()).getTargetFunction();
				fn.notifyListener(completeLabel, val, getContext());
			} else {
				Logger @out = controller.getTraceFunctionDestination();
				if (@out != null) {
					Trace.traceItem(val, completeLabel, @out);
				}
			}
		}
	}
}



}
