using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Singulink.Numerics;
using Microsoft.Extensions.Primitives;
using System.Text;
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
/// A StreamingAdjunct is an object associated with an expression (or other construct)
/// that is responsible for determining the streamability properties of that construct,
/// </summary>
/// <remarks>
/// determining the strategy for evaluating that construct in a streaming way, and constructing
/// the agencies (watch-makers, feed-makers) that execute the evaluation.
/// <para/>
/// The base class for StreamingAdjuncts handles simple cases where all operands are atomic
/// </remarks>
public class StreamingAdjunct {

	/// <summary>
	/// Maps an expression's streamer name to the adjunct class instantiated for it; filled once in
	/// the static constructor and read by createStreamingAdjunct.
	/// </summary>
	private static readonly IDictionary<string, System.Type> adjunctMap;

	static StreamingAdjunct() {
		adjunctMap = emptyAdjunctMap();
		map("AdjacentTextNodeMerger", typeof(AdjacentTextNodeMergerAdjunct));
		map("ApplyImports", typeof(ApplyImportsAdjunct));
		map("ApplyTemplates", typeof(ApplyTemplatesAdjunct));
		map("ArrayBlock", typeof(ArrayBlockAdjunct));
		map("AtomicSequenceConverter", typeof(AtomicSequenceConverterAdjunct));
		map("Atomizer", typeof(AtomizerAdjunct));
		map("AxisExpression", typeof(AxisExpressionAdjunct));
		map("Block", typeof(BlockAdjunct));
		map("CallTemplate", typeof(CallTemplateAdjunct));
		map("CardinalityChecker", typeof(CardinalityCheckerAdjunct));
		map("Choose", typeof(ChooseAdjunct));
		map("ConditionalBlock", typeof(ConditionalBlockAdjunct));
		map("ContextItemExpr", typeof(ContextItemExprAdjunct));
		map("Copy", typeof(CopyAdjunct));
		map("CopyOf", typeof(CopyOfAdjunct));
		map("CurrentGroup", typeof(CurrentGroupStreamer));
		map("DocumentInstr", typeof(DocumentInstrAdjunct));
		map("DocumentSorterAdjunct", typeof(DocumentSorterAdjunct));
		map("ElementCreator", typeof(ElementCreatorAdjunct));
		map("EmptyTextNodeRemover", typeof(EmptyTextNodeRemoverAdjunct));
		map("FilterExpression", typeof(FilterExpressionAdjunct));
		map("FirstItemExpression", typeof(FirstItemExpressionAdjunct));
		map("ForEach", typeof(ForEachAdjunct));
		map("ForEachGroup", typeof(ForEachGroupAdjunct));
		map("ForExpression", typeof(ForExpressionAdjunct));
		map("Fork", typeof(ForkAdjunct));
		map("GeneralComparison", typeof(GeneralComparisonAdjunct));
		map("InstanceOf", typeof(InstanceOfAdjunct));
		map("IsLastExpr", typeof(IsLastExprAdjunct));
		map("ItemChecker", typeof(ItemCheckerAdjunct));
		map("Iterate", typeof(IterateAdjunct));
		map("Literal", typeof(LiteralAdjunct));
		map("MergeInstr", typeof(MergeInstrAdjunct));
		map("NextIteration", typeof(NextIterationAdjunct));
		map("NextMatch", typeof(NextMatchAdjunct));
		map("OnEmpty", typeof(OnEmptyAdjunct));
		map("OnNonEmpty", typeof(OnNonEmptyAdjunct));
		map("RootExpression", typeof(RootExpressionAdjunct));
		map("ResultDocument", typeof(ResultDocumentAdjunct));
		map("SequenceInstr", typeof(SequenceInstrAdjunct));
		map("SimpleNodeConstructor", typeof(SimpleNodeConstructorAdjunct));
		map("SingletonAtomizer", typeof(SingletonAtomizerAdjunct));
		// SlashExpression shares the ForEach adjunct, so a path step is streamed the same way as
		// an xsl:for-each over the same selection.
		map("SlashExpression", typeof(ForEachAdjunct));
		map("SortExpression", typeof(SortExpressionAdjunct));
		map("SubscriptExpression", typeof(SubscriptExpressionAdjunct));
		map("SwitchExpression", typeof(SwitchAdjunct));
		map("TailExpression", typeof(TailExpressionAdjunct));
		map("TraceExpr", typeof(TraceExprAdjunct));
		map("TryCatch", typeof(TryCatchAdjunct));
		map("UseAttributeSet", typeof(UseAttributeSetAdjunct));
		map("VariableReference", typeof(VariableReferenceAdjunct));
		map("VennExpression", typeof(VennExpressionAdjunct));
		map("WherePopulated", typeof(WherePopulatedAdjunct));
	}

	public static IDictionary<string, System.Type> emptyAdjunctMap() {
		return new Dictionary<string, System.Type>();
	}

	private static void map(string s, System.Type a) {
		MapUtils.Put(adjunctMap, s, a);
	}

	/**
	 * Factory method to create a StreamingAdjunct for a given expression
	 * @param config  the Saxon configuration
	 * @param exp     the expression
	 * @return        the correct kind of StreamingAdjunct for the expression
	 */
	public static StreamingAdjunct makeStreamingAdjunct(Configuration config, Expression exp) {
		// The adjunct is created first and only then given the configuration and expression;
		// subclasses that override setExpression, such as SwitchAdjunct, read the expression
		// there, so it must be set before any other use.
		StreamingAdjunct function = createStreamingAdjunct(config, exp);
		function.setConfiguration(config);
		function.setExpression(exp);
		return function;
	}

	private static StreamingAdjunct createStreamingAdjunct(Configuration config, Expression exp) {
		// Special cases are tried in order before the name lookup; a match that returns here never
		// reaches the streamer-name table.
		if (exp is DocumentSorter) {
			Expression baseExp = ((DocumentSorter)exp).getBaseExpression();
			// When the sorted path's action is a reverse() call, the step is replaced by the
			// call's first argument, dropping the reversal from the path; this mutates the
			// expression tree.
			if (baseExp is SlashExpression && ((SlashExpression)baseExp).getActionExpression().isCallOn(typeof(Reverse))) {
				((SlashExpression)baseExp).setStep(((SystemFunctionCall)((SlashExpression)baseExp).getActionExpression()).getArg(0));
			}
			return new DocumentSorterAdjunct();
		} else if (exp is IntegratedFunctionCall) {
			// An integrated function can supply its own adjunct; if it returns anything else,
			// control falls through to the streamer-name lookup below.
			object o = ((IntegratedFunctionCall)exp).getFunction().getStreamingImplementation();
			if (o is StreamingAdjunct) {
				return (StreamingAdjunct)o;
			}
		} else if (exp is LetExpression) {
			Expression act = ((LetExpression)exp).getAction();
			// A let whose action is known to be consuming gets the B variant; an action whose
			// posture is not yet computed takes the plain adjunct.
			if (Streamability.getPostureAndSweepIfKnown(act) != null && Streamability.getSweep(act) == Sweep.CONSUMING) {
				return new LetExpressionAdjunctB();
			} else {
				return new LetExpressionAdjunct();
			}
		} else if (exp is StreamInstr) {
			return adjunctForStreamInstr((StreamInstr)exp);
		} else if (exp is SystemFunctionCall) {
			SystemFunctionCall sfc = (SystemFunctionCall)exp;
			StreamingAdjunct function = StreamerMap.getStreamingAdjunct(sfc.getTargetFunction().getStreamerName());
			// A context-item accessor with no registered streamer is rewritten with an explicit
			// context item and the rewritten expression is classified afresh through the full
			// factory.
			if (function == null && sfc.getTargetFunction() is ContextItemAccessorFunction) {
				// we've probably got here because the call has been tagged unclassified because
				// it isn't part of the consuming/motionless etc pipeline
				Expression ex = ((ContextItemAccessorFunction)sfc.getTargetFunction()).makeContextItemExplicit();
				return makeStreamingAdjunct(config, ex);
			}
			return function == null ? new StreamingAdjunct() : function;
		} else if (exp is UserFunctionCall) {
			UserFunctionCall udf = ((UserFunctionCall)exp);
			FunctionStreamability functionStreamability = udf.getFunction().getDeclaredStreamability();
			if (functionStreamability != FunctionStreamability.UNCLASSIFIED) {
				if (functionStreamability == FunctionStreamability.FILTER) {
					return new FilterFunctionCallAdjunct();
				} else if (functionStreamability == FunctionStreamability.ABSORBING) {
					// For each declared category below, a first argument known to be grounded
					// needs no special handling, so the default adjunct is used; unknown
					// streamability counts as not grounded.
					if (Streamability.getPostureAndSweepIfKnown(udf.getArg(0)) != null &&
							Streamability.getPosture(udf.getArg(0)) == Posture.GROUNDED) {
						return new StreamingAdjunct();		// apply defaults
					} else {
						return new AbsorbingFunctionCallAdjunct();
					}
				} else if (functionStreamability == FunctionStreamability.SHALLOW_DESCENT) {
					if (Streamability.getPostureAndSweepIfKnown(udf.getArg(0)) != null &&
							Streamability.getPosture(udf.getArg(0)) == Posture.GROUNDED) {
						return new StreamingAdjunct();
					} else {
						return new ShallowDescentFunctionCallAdjunct();
					}
				} else if (functionStreamability == FunctionStreamability.DEEP_DESCENT) {
					if (Streamability.getPostureAndSweepIfKnown(udf.getArg(0)) != null &&
							Streamability.getPosture(udf.getArg(0)) == Posture.GROUNDED) {
						return new StreamingAdjunct();
					} else {
						return new DeepDescentFunctionCallAdjunct();
					}
				} else if (functionStreamability == FunctionStreamability.ASCENT) {
					if (Streamability.getPostureAndSweepIfKnown(udf.getArg(0)) != null &&
							Streamability.getPosture(udf.getArg(0)) == Posture.GROUNDED) {
						return new StreamingAdjunct();
					} else {
						return new AscentFunctionCallAdjunct();
					}
				} else {
					return new UserFunctionCallAdjunct();
				}
			}
		}

		// Any expression that declares a streamer name must be in the table; a missing entry or a
		// failed instantiation is an internal error, not a streaming error.
		if (exp.getStreamerName() != null) {
			System.Type ceClass = MapUtils.Get(adjunctMap, exp.getStreamerName());
			if (ceClass == null) {
				throw new AssertionError("No streaming support for " + exp.getStreamerName());
			}
			StreamingAdjunct taw;
			try {
				// Activator needs a public parameterless constructor on every mapped type.
				taw = (StreamingAdjunct)Activator.CreateInstance(ceClass);
			} catch (Exception e) {
				throw new AssertionError(e);
			}
			return taw;
		} else {
			return new StreamingAdjunct();
		}
	}

	private static StreamingAdjunct adjunctForStreamInstr(StreamInstr stream) {
		return new StreamInstrAdjunct(stream);
	}

	private Configuration config;
	private Expression expression;

	/**
	 * Set the Configuration
	 *
	 * @param config the Saxon configuration
	 */
	public void setConfiguration(Configuration config) {
		this.config = config;
	}

	/**
	 * Get the Configuration
	 *
	 * @return the Saxon configuration
	 */
	public Configuration getConfiguration() {
		return config;
	}

	/**
	 * Set the expression being adjuncted
	 *
	 * @param expression the expression
	 */
	public virtual void setExpression(Expression expression) {
		this.expression = expression;
	}

	/**
	 * Get the expression
	 *
	 * @return the expression
	 */

	public Expression getExpression() {
		return expression;
	}


	/**
	 * Say whether the expression is grounded: that is, whether it will consume the
	 * whole input stream, without using any of it (in other words, the function is a constant,
	 * which might be an expensive constant)
	 *
	 * @param contextInfo information about the type of context item
	 * @param reasons if not null, used to return a message indicating why
	 *          the expression was not grounded
	 * @return the posture and sweep of the function
	 */
	public virtual PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
		// Default rule: derive posture and sweep from the operands with the general rules;
		// subclasses override this for constructs with special rules.
		Expression e = getExpression();
		IEnumerable<Operand> operands = e.operands();
		return Streamability.generalStreamabilityRules(e, operands, contextInfo, reasons);
	}


	/// <summary>
	/// Returns knownConsumingArg unchanged unless it is -1; otherwise scans for the last operand
	/// whose sweep is consuming. With sweeps (motionless, consuming, consuming) the result is 2.
	/// </summary>
	public static int findConsumingArg(Expression expression, int knownConsumingArg) {
		if (knownConsumingArg == -1) {
			int i = 0;
			// m starts at 0, so when no operand is consuming the result is 0 and the check below
			// does not fire.
			int m = 0;
			foreach (Operand o in expression.operands()) {
				if (Streamability.getSweep(o.getChildExpression()) == Sweep.CONSUMING) {
					m = i;
				}
				i++;
			}
			if (m == -1) {
				throw new XPathException("No consuming subexpression found");
			}
			return m;
		} else {
			return knownConsumingArg;
		}
	}

	/**
	 * Construct a pattern corresponding to the struct of this instruction.
	 * <p>For this function we're only set up to deal with it as a PatternSponsor;
	 * the real work gets done in the streaming limb, and so the pattern doesn't
	 * need to exercise the full power of navigation.</p>
	 * <p>The method is generally called only on an instruction that has been determined
	 * to be streamable in push mode.</p>
	 * <p>If the method returns null, it indicates that this function cannot
	 * support a pattern.</p>
	 *
	 * @param config supplied for convenience, the global Configuration
	 * @return a Pattern corresponding to this instruction, or null
	 */
	public virtual Pattern toStreamingPattern(Configuration config) {
		return null;
	}

	/**
	 * Get an agency that will create a WatchManager for this expression.
	 * Note that only certain kinds of expression can be watched in this way
	 * (specifically those that can be module-granular), so the method can return null.
	 * <p>For a grouping watch, selection criteria are ignored, and a period
	 * call back must be scheduled before anything can be matched</p>
	 *
	 * @param forGrouping true if setting up a grouping watch
	 * @return a WatchMaker for this expression, or null if there is none.
	 */
	public virtual WatchMaker getWatchMaker(bool forGrouping) {
		// Striding or crawling expressions need a watch, so failing to provide one is reported as
		// a static streaming error; any other posture simply gets no watch.
		Posture posture = Streamability.getPosture(getExpression());
		if (posture == Posture.STRIDING || posture == Posture.CRAWLING) {
			throw new XPathException("No watch implemented for " + getExpression().getExpressionName(),
									 "SXST0067", getExpression().getLocation());
		}
		return null;
	}

	public virtual FeedMaker getFeedMaker(int arg) {
		if (this is FeedMaker) {
			return (FeedMaker)this;
		} else {
			return getDefaultFeedMaker(arg);
		}
	}

	/**
	 * Get a FeedMaker for an operand (usually the only streamable operand) of this expression.
	 * <p>No sweeping is permitted to the left of the operand that has this posture: otherwise
	 * the stream would be re-wound, and for an unbounded stream that's not possible.
	 * This rule applies to each individual (descendant, N1) operand of this function call.</p>
	 * @param arg the operand for which streamability is being calculated, or -1 for the main operand
	 * @return a FeedMaker appropriate for this function call and operand.
	 * @throws net.sf.saxon.trans.XPathException if this is a streaming error
	 * @since 11.0
	 */
	protected internal FeedMaker getDefaultFeedMaker(int arg) {
		// If the only streamable operand is consuming, wrap the operand in a ConsumingOperand.
		// At this stage, the expression has not actually been allocated to an adjunct,
		// so we don't actually know, but we can assume that since a consuming operand was selected,
		// the whole expression must be consuming with respect to that operand.
		// Note, it's streamable, so there's no sweep to the left of the operand
		bool found = false;
		// Locates the operand at position arg; with arg -1 or out of range, operand stays null and
		// multipleArgs stays false.
		int i = 0;
		Operand operand = null;
		bool multipleArgs = false;
		foreach (Operand o in getExpression().operands()) {
			if (i++ == arg) {
				multipleArgs = Cardinality.allowsMany(o.getRequiredType().getCardinality());
				operand = o;
			}
		}
		// A static call whose chosen operand takes at most one item is evaluated directly on each
		// item by a CallableFeed, with no buffering.
		if (getExpression() is StaticFunctionCall) {
			if (!multipleArgs) {
				Function fn = ((StaticFunctionCall)getExpression()).getTargetFunction();
				Expression[] args = ((StaticFunctionCall)getExpression()).getArguments();
				return new FeedMakerDelegate((watchManager, @out, context) =>
					new CallableFeed(fn, @out, context, args));
			} // else drop through
		}
		// Otherwise the operand is wrapped in a ConsumingOperand that copies the child's posture
		// and sweep, so later analysis still sees it as consuming; this changes the expression
		// tree in place, so calling it twice wraps twice.
		Expression child = operand.getChildExpression();
		ConsumingOperand consumer = new ConsumingOperand(child);
		operand.setChildExpression(consumer);
		consumer.getOperand().setOperandRole(new OperandRole(0, operand.getUsage()));
		Streamability.setPostureAndSweep(consumer, Streamability.getPostureAndSweepIfKnown(child));
		return new FeedMakerDelegate((watchManager, @out, context) =>
			new BufferingFeed(getExpression(), @out, context));
	}


	/**
	 * Generate a string uniquely identifying the position of an item in the stream; used
	 * as a key when building fleeting extents
	 * @param node the node being identified
	 * @return a string identifier of the node, consistent among nodes in the same source document
	 */
	public static string genId(NodeInfo node) {
		// Sixteen is only an initial capacity; the builder grows if the identifier is longer.
		Saxon.Ejava.lang.StringBuilder sb = new Saxon.Ejava.lang.StringBuilder(16);
		node.generateId(sb);
		return sb.ToString();
	}

	/// <summary>
	/// Adjunct for a stream instruction: its result is always classed as grounded, taking only the
	/// sweep of the href operand.
	/// </summary>
	private class StreamInstrAdjunct : StreamingAdjunct {
		private readonly StreamInstr stream;

		public StreamInstrAdjunct(StreamInstr stream) {
			this.stream = stream;
		}

		public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
			// Called for its side effect of computing and recording the href's streamability and
			// reasons; the return value is ignored.
			Streamability.getStreamability(stream.getHref(), contextInfo, reasons);
			return new PostureAndSweep(Posture.GROUNDED, Streamability.getSweep(stream.getHref()));
		}		
	}

}



}
