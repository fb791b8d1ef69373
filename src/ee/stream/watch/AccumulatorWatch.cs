/*
 * Evaluates one streamable accumulator as the streamed input passes through the watch pipeline.
 * For each new node the watch applies the matching pre-descent rule and stores the result in a
 * stack indexed by depth. Post-descent rules run at once for leaf nodes, and for parent nodes when
 * the end event arrives. A failing rule or initial value is not thrown at once. Instead it is kept
 * as a wrapped XPathException, which the value getters throw when they read it. setWatchManager
 * and setNodeStack must be called before open, and open before any event. The getters can also
 * push processing forward to a node whose events this watch has not yet handled.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.util;
using Saxon.Hej.value;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Item = Saxon.Hej.om.Item;
using Location = Saxon.Hej.s9api.Location;


namespace Saxon.Eej.ee.stream.watch
{


    /**
     *  This class represents a Watch (a stage in the streaming processing pipeline) for a streamable accumulator.
     */

    public class AccumulatorWatch : PatternWatch
    {

        private readonly Accumulator accumulator;
        /// <summary>
        /// Rule sets for the before and after phases; getRule on either returns the rule matching a
        /// node, or null.
        /// </summary>
        private readonly SimpleMode preDescentMode;
        private readonly SimpleMode postDescentMode;
        /// <summary>
        /// The running accumulator value. After a failed rule or initial value it holds an
        /// ObjectValue wrapping the XPathException, and applyRule then passes that value on
        /// unchanged.
        /// </summary>
        private Sequence currentValue;
        /// <summary>
        /// The last node handled in each phase, compared by node number. A node can arrive twice,
        /// once through its own event and once through an early lookup from a getter, and this
        /// keeps it to one run per phase.
        /// </summary>
        private FleetingNode lastPredescentNode;
        private FleetingNode lastPostdescentNode;
        /// <summary>
        /// Created in open; its current iterator is a ManualIterator whose context item and
        /// position track the nodes as they arrive.
        /// </summary>
        private XPathContextMajor context;
        private WatchManager watchManager;

        /// <summary>
        /// Supplied by setNodeStack; its Count gives the depth of the current event, with the
        /// document node at depth 0.
        /// </summary>
        private Stack<FleetingNode> nodeStack;
        /// <summary>
        /// Entry i holds the pre-descent value of the open node at depth i. Siblings at the same
        /// depth overwrite each other's entry, so only the entries on the current ancestor chain
        /// are meaningful.
        /// </summary>
        private readonly IndexedStack<Sequence> preDescentStack = new IndexedStack<Sequence>();
        /// <summary>
        /// A collector is pushed when an element with a capturing post-descent rule starts, and
        /// applyRule pops it when that rule fires; nesting keeps the pushes and pops in matching
        /// order.
        /// </summary>
        private readonly Stack<ComplexContentOutputter> captureStack = new Stack<ComplexContentOutputter>();
        /// <summary>
        /// Reports to isBeingComputed which phase's rule is being evaluated right now; it is reset
        /// to UNSPECIFIED after each rule.
        /// </summary>
        private AccumulatorFn.Phase beingComputed = AccumulatorFn.Phase.UNSPECIFIED;

        public AccumulatorWatch(Accumulator accumulator)
        {
            this.accumulator = accumulator;
            preDescentMode = accumulator.getPreDescentRules();
            postDescentMode = accumulator.getPostDescentRules();
            // The any-node test makes this watch see every node. Which rules apply is decided
            // later by the two modes.
            setSelection(new NodeTestPattern(AnyNodeTest.getInstance()));
        }

        public Accumulator getAccumulator()
        {
            return accumulator;
        }

        public XPathContext getContext()
        {
            return context;
        }



        public override void open(Terminator terminator)
        {
            // A clean context keeps rule evaluation away from the caller's variables and focus. A
            // stack frame sized for the initial-value expression's variables is set up before that
            // expression is evaluated.
            context = watchManager.getXPathContext().newCleanContext();
            context.setCurrentComponent(accumulator.getDeclaringComponent());
            SlotManager stackFrameMap = accumulator.getSlotManagerForInitialValueExpression();
            context.setStackFrame(stackFrameMap, SequenceTool.makeSequenceArray(stackFrameMap.getNumberOfVariables()));
            context.setCurrentIterator(new ManualIterator());

            try
            {
                currentValue = ExpressionTool.eagerEvaluate(accumulator.getInitialValueExpression(), getContext());
            }
            catch (XPathException err)
            {
                // A failing initial value is stored rather than thrown, so the error surfaces only
                // when a getter reads the value.
                currentValue = new ObjectValue<XPathException>(err);
            }

        }

        public void setNodeStack(Stack<FleetingNode> stack)
        {
            nodeStack = stack;
        }

        /*@NotNull*/
        public void setWatchManager(WatchManager watchManager)
        {
            this.watchManager = watchManager;
        }

        /*@Nullable*/
        public override Receiver startSelectedParentNode(/*@NotNull*/ FleetingParentNode node, /*@NotNull*/ Location locationId)
        {
            int number = node.getNodeNumber();
            // Skips a node already handled. This happens when getPreDescentValue has run this
            // method early and the real start event arrives later.
            if (lastPredescentNode != null && number == lastPredescentNode.getNodeNumber())
            {
                return null;
            }
            lastPredescentNode = node;

            ManualIterator mi = (ManualIterator)context.getCurrentIterator();
            mi.setContextItem(node);
            mi.incrementPosition();

            Rule rule = preDescentMode.getRule(node, context);
            // With no matching rule, the node keeps the current value unchanged.
            Sequence newValue = currentValue;
            if (rule != null)
            {
                beingComputed = AccumulatorFn.Phase.BEFORE;
                newValue = applyRule(node, rule);
                beingComputed = AccumulatorFn.Phase.UNSPECIFIED;
                currentValue = newValue;
                if (accumulator.isTracing())
                {
                    context.getConfiguration().getLogger().info(accumulator.getAccumulatorName().getDisplayName() + " BEFORE " +
                                                                    Navigator.getPath(node) + ": " + Err.depictSequence(
                        newValue));
                }
            }

            // Only the capture set-up happens here; the post-descent rule itself runs in
            // endSelectedParentNode.
            rule = postDescentMode.getRule(node, context);
            if (rule != null)
            {
                AccumulatorRule ifd = (AccumulatorRule)rule.getAction();
                if (ifd.isCapturing())
                {
                    // The snapshot watch copies the subtree into this collector as its events
                    // arrive. When the element ends, the after-rule can therefore see a complete
                    // copy rather than a streamed node.
                    ComplexContentOutputter cco = new ComplexContentOutputter(new SequenceCollector(getPipelineConfiguration()));
                    Watch watch = SnapshotFeed.getWatch(new DecomposingFeed(cco, context), AnchorPattern.getInstance(), watchManager, context);
                    watchManager.addWatch(watch, true);
                    captureStack.Push(cco);
                }
            }


            // Here the stack is taken to include this parent node, so its own depth is Count - 1.
            // For example, the document node has Count 1 and is stored at index 0. In processItem
            // a leaf is not on the stack and uses Count itself.
            int depth = nodeStack.Count;
            setAtDepth(preDescentStack, depth - 1, newValue);
            return null;
        }

        /// <summary>
        /// Errors are stored as an external object wrapping an XPathException, and this test tells
        /// them apart from ordinary values.
        /// </summary>
        private static bool valueIsException(Sequence value)
        {
            return value is AnyExternalObject && ((AnyExternalObject)value).getWrappedObject() is XPathException;
        }

        private static void detectErrorValue(Sequence value)
        {
            if (valueIsException(value))
            {
                var e = (XPathException)((AnyExternalObject)value).getWrappedObject();
                throw e;
            }
        }

        /// <summary>
        /// Evaluates a rule's new-value expression with the node as context item and the current
        /// value bound to local slot 0. It returns an error value instead of throwing. Once
        /// currentValue is an error, no further rule is evaluated and the error is carried forward.
        /// </summary>
        private Sequence applyRule(/*@NotNull*/ FleetingNode node, /*@Nullable*/ Rule rule)
        {
            if (valueIsException(currentValue))
            {
                return currentValue;
            }

            AccumulatorRule ifd = (AccumulatorRule)rule.getAction();
            Expression exp = ifd.getNewValueExpression();
            XPathContextMajor c2 = context.newCleanContext();
            c2.getController();

            var node2 = (NodeInfo)node;
            if (ifd.isPostDescent() && ifd.isCapturing())
            {
                // For a capturing after-rule, the context item is the captured copy, taken as the
                // first item the snapshot collector received, rather than the streamed node.
                ComplexContentOutputter cco = captureStack.Pop();
                node2 = (NodeInfo)((SequenceCollector)cco.getReceiver()).getFirstItem();
            }

            ManualIterator mi = new ManualIterator(node2);
            c2.setCurrentIterator(mi);
            c2.openStackFrame(ifd.getStackFrameMap());
            c2.setLocalVariable(0, currentValue);
            c2.setCurrentComponent(accumulator.getDeclaringComponent());
            c2.setTemporaryOutputState(StandardNames.XSL_ACCUMULATOR_RULE);
            try
            {
                return Evaluator.EagerSequence.INSTANCE.evaluate(exp, c2);

            }
            catch (XPathException err)
            {
                return new ObjectValue<XPathException>(err);
            }

        }



        /// <summary>
        /// Appends when depth is at or beyond the current size, and otherwise overwrites. For
        /// example, with size 2, depth 2 pushes a third entry, while depth 1 replaces the second.
        /// </summary>
        private static void setAtDepth(/*@NotNull*/ IndexedStack<Sequence> stack, int depth, Sequence value)
        {
            if (depth >= stack.size())
            {
                stack.push(value);
            }
            else
            {
                stack.set(depth, value);
            }
        }

        /// <summary>
        /// Lets callers find out whether a rule of the given phase is being evaluated on this watch
        /// at this moment.
        /// </summary>
        public bool isBeingComputed(AccumulatorFn.Phase phase)
        {
            return beingComputed == phase;
        }

        public override void processItem(Item item)
        {
            FleetingNode node = (FleetingNode)item;
            if (node.getNodeKind() == Saxon.Hej.type.Type.ATTRIBUTE)
            {
                // We can skip attribute nodes on a leaf watch because the match is performed by the node test, not by the
                // parent event.
                return;
            }
            ManualIterator mi = (ManualIterator)context.getCurrentIterator();
            mi.setContextItem(item);
            mi.incrementPosition();


            // Duplicate check, as in startSelectedParentNode, for a leaf that an early getter call
            // has already processed.
            int number = node.getNodeNumber();
            if (lastPredescentNode != null && number == lastPredescentNode.getNodeNumber())
            {
                return;
            }
            lastPredescentNode = node;

            Rule rule = preDescentMode.getRule(item, context);
            if (rule != null)
            {
                beingComputed = AccumulatorFn.Phase.BEFORE;
                currentValue = applyRule(node, rule);
                beingComputed = AccumulatorFn.Phase.UNSPECIFIED;
                if (accumulator.isTracing())
                {
                    context.getConfiguration().getLogger().info(accumulator.getAccumulatorName().getDisplayName() + " BEFORE " +
                                                                    Navigator.getPath(node) + ": " + Err.depictSequence(
                        currentValue));
                }
            }
            // depth is depth of this node, that is of the parent + 1. Top node = document node = 0.
            int depth = nodeStack.Count;
            // The before value is stored before the after-rule runs, so the stack keeps the leaf's
            // pre-descent value while currentValue moves on.
            setAtDepth(preDescentStack, depth, currentValue);


            // A leaf has no separate end event, so its post-descent rule runs straight after the
            // pre-descent one.
            rule = postDescentMode.getRule(item, context);
            if (rule != null)
            {
                beingComputed = AccumulatorFn.Phase.AFTER;
                currentValue = applyRule(node, rule);
                beingComputed = AccumulatorFn.Phase.UNSPECIFIED;
                if (accumulator.isTracing())
                {
                    context.getConfiguration().getLogger().info(accumulator.getAccumulatorName().getDisplayName() + " AFTER " +
                                                                    Navigator.getPath(node) + ": " + Err.depictSequence(
                        currentValue));
                }
            }

        }


        public override void endSelectedParentNode(/*@NotNull*/ Location locationId)
        {
            // The node being ended is the top of nodeStack, which must still hold it when this
            // method runs.
            FleetingNode node = nodeStack.Peek();
            int number = node.getNodeNumber();
            // Skips a node whose post-descent processing has already been driven early by
            // getPostDescentValue.
            if (lastPostdescentNode != null && number == lastPostdescentNode.getNodeNumber())
            {
                return;
            }
            lastPostdescentNode = node;

            Rule rule = postDescentMode.getRule(node, context);
            if (rule != null)
            {
                beingComputed = AccumulatorFn.Phase.AFTER;
                currentValue = applyRule(node, rule);
                beingComputed = AccumulatorFn.Phase.UNSPECIFIED;
                if (accumulator.isTracing())
                {
                    context.getConfiguration().getLogger().info(accumulator.getAccumulatorName().getDisplayName() + " AFTER " + Navigator.getPath(node) + ": " + Err.depictSequence(currentValue));
                }
            }

        }

        public override void close()
        {
        }

        /// <summary>
        /// If the node comes later, by node number, than the last node handled, its pre-descent
        /// processing runs now, so the lookup can be answered before the node's event reaches this
        /// watch. Any error held in currentValue or in the stored value is then thrown.
        /// </summary>
        public Sequence getPreDescentValue(/*@NotNull*/ FleetingNode node)
        {

            if (lastPredescentNode == null || node.getNodeNumber() > lastPredescentNode.getNodeNumber())
            {
                if (node is FleetingParentNode)
                {
                    startSelectedParentNode((FleetingParentNode)node, Loc.NONE);
                }
                else
                {
                    processItem(node);
                }
            }
            detectErrorValue(currentValue);

            // Reads the entry for the node's depth. The entry holds this node's value only while
            // the node is on the current ancestor chain, since siblings at the same depth
            // overwrite it.
            Sequence result = preDescentStack.get(node.getDepth());

            detectErrorValue(result);
            return result;


        }

        /// <summary>
        /// Reads by depth only and does not move processing forward.
        /// </summary>
        public Sequence getPreDescentValueAtDepth(int depth)
        {
            Sequence result = preDescentStack.get(depth);

            detectErrorValue(result);
            return result;
        }

        /// <summary>
        /// A null node means the top of nodeStack. The after-value is simply currentValue once that
        /// node's post-descent processing has run.
        /// </summary>
        public Sequence getPostDescentValue(FleetingNode node)
        {
            if (node == null)
            {
                node = nodeStack.Peek();
            }

            if (lastPostdescentNode == null || node.getNodeNumber() > lastPostdescentNode.getNodeNumber())
            {
                if (node is FleetingParentNode)
                {
                    endSelectedParentNode(Loc.NONE);
                }
                else
                {
                    processItem(node);
                }
            }
            Sequence result = currentValue;
            detectErrorValue(result);
            return result;
        }


    }
}
