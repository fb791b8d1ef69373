/*
 * Streams a let expression. When the bound sequence consumes the stream, its events are inverted
 * and collected into a sequence. The variable is bound and the action is run only when the
 * collecting feed closes. Otherwise the base adjunct's watch maker is used. Streamability analysis
 * also marks a let that binds the context item as inspection-only, when every reference to the
 * variable in the action only inspects it.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Location = Saxon.Hej.s9api.Location;
using SchemaType = Saxon.Hej.type.SchemaType;
using SimpleType = Saxon.Hej.type.SimpleType;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
	/// Streaming adjunct for a LetExpression.
	/// </summary>
	public class LetExpressionAdjunct : StreamingAdjunct
	{

        /// <summary>
        /// If the sequence of the let expression is consuming, it is inverted and its items are collected
        /// before the action is evaluated with the variable bound to them. Otherwise the default
        /// watch maker of the base class is used.
        /// </summary>
        /// @param forGrouping the return value is used for grouping
        /// @return the WatchMaker that prepares the transient machinery for this streaming adjunct
        public override WatchMaker getWatchMaker(bool forGrouping) {
            // For a consuming sequence, the inverted route gets a prepended push action whose feed
            // maker is the collecting feed defined below, so every watch made through the route
            // collects the sequence before the action runs.
            Expression select = ((LetExpression) getExpression()).getSequence();
            if (Streamability.getSweep(select) == Sweep.CONSUMING) {
                Inversion invert = Inversion.invertExpression(select, forGrouping);
                Inversion route = invert.copy();
                Inversion.PushAction finish = new Inversion.PushAction();
                finish.feedMaker = new FeedMakerForConsumingSelect((LetExpression) getExpression());
                finish.pushMethod = 16;
                finish.streamingChildSequence = 0;
                route.prepend(finish);
                return (watchManager, @out, context) => route.getWatch(watchManager, @out, context);

            } else {
                // select attribute is not consuming
                return base.getWatchMaker(forGrouping);
            }
        }



        /// <summary>
        /// Compute the streamability of the expression
        /// </summary>
        /// @param contextInfo the static context item information
        /// @param reasons    if non-null, is used to append reasons why the result might be ROAMING
        /// @return the streamability analysis of the expression
        public override PostureAndSweep computeStreamability(
                ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
            LetExpression letExpr = (LetExpression) getExpression();
            // Only a let bound to '.' over a non-grounded context qualifies. If the action uses
            // the variable only by inspection, the sequence operand is marked as inspection before
            // the base analysis runs and sees it.
            if (letExpr.getSequence() is ContextItemExpression && contextInfo.getContextItemPosture() != Posture.GROUNDED
                    && !hasNonInspectionUsage(letExpr, letExpr.getAction())) {
                letExpr.getSequenceOp().setUsage(OperandUsage.INSPECTION);
            }
            return base.computeStreamability(contextInfo, reasons);
        }

        /// <summary>
        /// Walks the operand tree of child depth-first and returns true at the first reference to
        /// this binding whose operand usage is not inspection. It returns false when there are no
        /// operands or no such reference. References to other bindings are walked like any other
        /// operand.
        /// </summary>
        private bool hasNonInspectionUsage(LetExpression binding, Expression child) {
            foreach (Operand o in child.operands()) {
                if (o.getChildExpression() is VariableReference) {
                    if (((VariableReference) o.getChildExpression()).getBinding() == binding
                            && o.getUsage() != OperandUsage.INSPECTION) {
                        return true;
                    }
                    if (hasNonInspectionUsage(binding, o.getChildExpression())) {
                        return true;
                    }
                } else {
                    if (hasNonInspectionUsage(binding, o.getChildExpression())) {
                        return true;
                    }
                }
            }
            return false;
        }

        private class FeedMakerForConsumingSelect : FeedMaker {
            public readonly LetExpression letExpr;

            public FeedMakerForConsumingSelect(LetExpression letExpr) {
                this.letExpr = letExpr;
            }

            public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
                return new ItemFeedForConsumingSelect(letExpr, @out, context);
            }
        }


        private class ItemFeedForConsumingSelect : ItemFeed {
            /// <summary>
            /// Created in open, so every event method needs open to have been called first. The
            /// outputter builds items from the incoming events, and the collector keeps them.
            /// </summary>
            private SequenceCollector collector;
            private ComplexContentOutputter cco;

            public ItemFeedForConsumingSelect(Expression letExpr, ItemFeed @out, XPathContext context) : base(letExpr, @out, context) {}

            public override void open(Terminator terminator) {
                base.open(terminator);
                collector = new SequenceCollector(getResultFeed().getPipelineConfiguration());
                cco = new ComplexContentOutputter(collector);
            }

            public override void startDocument(int properties) {
                cco.startDocument(properties);
            }

            public override void startElement(NodeName elemName, SchemaType typeCode,
                                      Location location, int properties) {
                cco.startElement(elemName, typeCode, location, properties);
            }

            public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) {
                cco.startElement(elemName, type, attributes, namespaces, location, properties);
            }

            public override void endDocument() {
                cco.endDocument();
            }

            public override void @namespace(string prefix, string namespaceUri, int properties) {
                cco.@namespace(prefix, namespaceUri, properties);
            }

            public override void attribute(NodeName attName, SimpleType typeCode, string value,
                                   Location location, int properties) {
                cco.attribute(attName, typeCode, value, location, properties);
            }

            public override void endElement() {
                cco.endElement();
            }

            public override void characters(UnicodeString chars, Location location, int properties) {
                cco.characters(chars, location, properties);
            }

            public override void processingInstruction(string name, UnicodeString data, Location location, int properties) {
                cco.processingInstruction(name, data, location, properties);
            }

            public override void comment(UnicodeString content, Location location, int properties) {
                cco.comment(content, location, properties);
            }

            /// <summary>
            /// Whole items and events both go through the same outputter, so they end up in one
            /// collected sequence.
            /// </summary>
            public override void append(Item item) {
                cco.append(item);
            }

            public override void close() {
                // The action can run only here, after the whole sequence has been read. The
                // collected value is stored in the let's local slot of the feed's context, and the
                // action writes into the result feed before the base close runs.
                LetExpression letExpr = (LetExpression) getExpression();
                Sequence seq = collector.getSequence();
                XPathContext c2 = getContext();
                c2.setLocalVariable(letExpr.getLocalSlotNumber(), seq);
                letExpr.getAction().process(getResultFeed(), c2);
                base.close();
            }
        }
    }
}
