using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.type;
using Saxon.Hej.om;
using Saxon.Hej.value;
using System;
using System.Collections.Generic;
using System.Linq;
using Expression = Saxon.Hej.expr.Expression;
using Outputter = Saxon.Hej.@event.Outputter;
using OutputterEvent = Saxon.Hej.@event.OutputterEvent;
using OutputterEventBuffer = Saxon.Hej.@event.OutputterEventBuffer;
using Receiver = Saxon.Hej.@event.Receiver;
using ReceiverOption = Saxon.Hej.@event.ReceiverOption;
using SignificantItemDetector = Saxon.Hej.@event.SignificantItemDetector;
using Location = Saxon.Hej.s9api.Location;
using StringConstants = Saxon.Hej.str.StringConstants;
using UnicodeString = Saxon.Hej.str.UnicodeString;
using StringValue = Saxon.Hej.value.StringValue;
using XPathException = Saxon.Hej.trans.XPathException;

namespace Saxon.Eej.ee.stream.adjunct {
    /// <summary>
	/// Streaming support for xsl:on-empty, xsl:on-non-empty 
	/// </summary>
	public class ConditionalBlockAdjunct : TransmissionAdjunct, FeedMaker
    {

        /// <summary>
        /// -1 means the consuming operand has not been located yet; it is recomputed from the
        /// expression before each use.
        /// </summary>
        private int consumingArg = -1;

        public override Saxon.Eej.ee.stream.watch.WatchMaker getWatchMaker(bool forGrouping)
        {
            // The consuming operand must be known before the watch is built, because open() and
            // close() split the children around it.
            consumingArg = findConsumingArg(getExpression(), consumingArg);
            return base.getWatchMaker(forGrouping);
        }

        public override Saxon.Eej.ee.stream.feed.ItemFeed makeItemFeed(Saxon.Eej.ee.stream.watch.WatchManager watchManager, Saxon.Eej.ee.stream.feed.ItemFeed output, XPathContext context)
        {
            // Recomputed here as well, since a feed can be made without getWatchMaker having been
            // called first.
            consumingArg = findConsumingArg(getExpression(), consumingArg);
            return new ConditionalBlockFeed((ConditionalBlock) getExpression(), consumingArg, output, context);
        }

        /// <summary>
		/// Tell the streaming run-time code to set aside content received until it is known
		/// whether it is empty or nonempty.
		/// </summary>
		public class ConditionalBlockFeed : ItemFeed
        {
            /// <summary>
            /// Index of the one child whose events stream through this feed; children before it run
            /// in open(), children after it run in close().
            /// </summary>
            private int consumingArg;
            /// <summary>
            /// Stays true until a significant event or item arrives; on-non-empty output is
            /// buffered and on-empty output is emitted only while this holds.
            /// </summary>
            private bool empty = true;
            private readonly IList<OnNonEmptyExpr> nonEmptyPendingList = new List<OnNonEmptyExpr>();
            /// <summary>
            /// Buffered events that are replayed in order on the first significant event, or are
            /// never sent if the block turns out empty.
            /// </summary>
            private readonly IList<OutputterEvent> tentativeContent = new List<OutputterEvent>();
            /// <summary>
            /// Nesting depth of streamed nodes; only top-level events, or children of a top-level
            /// document, make the block non-empty.
            /// </summary>
            private int level = 0;
            private bool watchForDocumentChildren;
            private readonly bool consumingArgIsOnEmpty;
            private bool emptyBeforeStream = true;

            internal ConditionalBlockFeed(ConditionalBlock exp, int arg, ItemFeed result, XPathContext context)
                : base(exp, result, context)
            {
                this.consumingArg = arg;
                // Recorded so that close() can treat the block as empty when the streamed child is
                // itself an on-empty instruction.
                consumingArgIsOnEmpty = exp.getChildExpression(arg) is OnEmptyExpr;
            }

            /**
             * Direct access to tentative output
             *
             * @return the content we have written tentatively
             */

            public IList<OutputterEvent> getTentativeContent()
            {
                return tentativeContent;
            }

            /**
             * Send out the tentative content: this will normally be done when a visible
             * event is encountered: that is, an event that distinguishes the output from
             * an empty sequence.
             */

            public void flushIfNonEmpty()
            {
                // Nothing is replayed while the block is still empty, so buffered on-non-empty
                // output stays held until content is known.
                if (!empty && tentativeContent.Count != 0)
                {
                    Outputter output = getNextOutputter();
                    foreach (OutputterEvent oe in tentativeContent)
                    {
                        oe.replay(output);
                    }
                    // Clearing the list after replay stops the same events from being replayed by
                    // a later flush.
                    tentativeContent.Clear();
                }
            }

            /**
             * Call this method when data is pushed from the consuming instruction to us.
             * It is assumed that the consuming instruction is the one that causes bytes
             * or nodes to go to the output destination. All other instructions put their
             * output in a buffer which can be discarded if not required, or replayed if
             * it turns out they are needed after all.
             */

            private void action()
            {
                // A nested start tag or text inside an element already written is not new
                // top-level content, so it must not change the empty flag.
                if (level == 0 || (level == 1 && watchForDocumentChildren))
                {
                    empty = false;
                }
                flushIfNonEmpty();
            }

            /**
             * Ask whether the data written so far is empty
             *
             * @return true if the events sent so far imply an empty sequence result
             */

            public bool isEmpty()
            {
                return empty;
            }

            private bool isSignificant(Item item)
            {
                return SignificantItemDetector.isSignificant(item);
            }

            /**
             * Start of event stream
             */
            public override void open(Saxon.Eej.ee.stream.watch.Terminator terminator)
            {
                base.open(terminator);
                var cond = (ConditionalBlock) getExpression();
                Outputter output = getNextOutputter();
                // Only the children before the consuming operand run at open; on-empty children
                // here are skipped and handled at close.
                for (int i = 0; i < consumingArg; i++)
                {
                    Expression child = cond.getChildExpression(i);
                    if (child is OnEmptyExpr)
                    { }
                    else if (child is OnNonEmptyExpr)
                    {
                        // While nothing significant has been seen, on-non-empty output goes to the
                        // tentative buffer rather than straight to the output.
                        if (empty)
                        {
                            var oeb = new OutputterEventBuffer();
                            oeb.setBuffer(tentativeContent);
                            ItemFeed.processItems(child.iterate(getContext()), oeb);
                        }
                        else
                        {
                            ItemFeed.processItems(child.iterate(getContext()), output);
                        }
                    }
                    else
                    {
                        SequenceTool.supply(child.iterate(getContext()),
                                item =>
                                {
                                    // The first significant item makes the block non-empty and
                                    // releases the buffered on-non-empty output before that item
                                    // is written.
                                    if (empty && isSignificant(item))
                                    {
                                        empty = false;
                                        flushIfNonEmpty();
                                    }
                                    output.append(item);
                                });
                    }
                }
                emptyBeforeStream = empty;
            }

            /**
             * Close the stream
             */
            public override void close()
            {
                // A streamed on-empty child makes no content of its own, so emptiness is decided
                // only by its sibling children.
                if (consumingArgIsOnEmpty)
                {
                    empty = emptyBeforeStream;
                }
                var cond = (ConditionalBlock)getExpression();
                Outputter output = getNextOutputter();
                // The children after the consuming operand run once the stream has ended.
                for (int i = consumingArg + 1; i < cond.size(); i++)
                {
                    Expression child = cond.getChildExpression(i);
                    {
                        if (child is OnEmptyExpr)
                        {
                            if (empty)
                            {
                                ItemFeed.processItems(child.iterate(getContext()), output);
                            }
                        }
                        else if (child is OnNonEmptyExpr)
                        {
                            if (empty)
                            {
                                // A trailing on-non-empty child with nothing after it can never be
                                // released, so its output is not buffered at all.
                                if (i != cond.size() - 1)
                                {
                                    var oeb = new OutputterEventBuffer();
                                    oeb.setBuffer(tentativeContent);
                                    ItemFeed.processItems(child.iterate(getContext()), oeb);
                                }
                            }
                            else
                            {
                                ItemFeed.processItems(child.iterate(getContext()), output);
                            }
                        }
                        else
                        {
                            SequenceTool.supply(child.iterate(getContext()),
                                    item =>
                                    {
                                        if (isSignificant(item))
                                        {
                                            empty = false;
                                            flushIfNonEmpty();
                                        }
                                        output.append(item);
                                    });
                        }
                    }

                }
                // Closing here passes the end of the sequence downstream only after every later
                // child has written its output.
                output.close();
            }

            public override Receiver startSelectedParentNode(Saxon.Eej.ee.stream.om.FleetingParentNode node, Location locationId)
            {
                // Any selected node arriving from upstream proves the result is not empty, so
                // pending on-non-empty expressions are emitted first.
                if (empty)
                {
                    // if any information arrives from upstream, content cannot be empty
                    empty = false;
                    flushIfNonEmpty();
                    foreach (OnNonEmptyExpr oe in nonEmptyPendingList)
                    {
                        ItemFeed.processItems(oe.iterate(getContext()), getNextOutputter());
                    }
                }

                return getResultFeed().startSelectedParentNode(node, locationId);
            }

            public override void endSelectedParentNode(Location locationId)
            {
                getResultFeed().endSelectedParentNode(locationId);
            }

            /**
             * Notify the start of a document node
             *
             * @param properties bit-significant flags indicating any special information
             */

            public override void startDocument(int properties)
            {
                if (level == 0)
                {
                    // With a document at the top, its children count as top-level content for the
                    // emptiness test in action().
                    watchForDocumentChildren = true;
                }
                level++;
                getNextOutputter().startDocument(properties);
            }

            /**
             * Notify the end of a document node
             */

            public override void endDocument()
            {
                level--;
                watchForDocumentChildren = false;
                getNextOutputter().endDocument();
            }

            /**
             * Notify the start of an element
             *
             * @param elemName   the name of the element.
             * @param typeCode   the type annotation of the element.
             * @param location   an object providing information about the module, line, and column where the node originated
             * @param properties bit-significant flags indicating any special information
             */

            public override void startElement(NodeName elemName, SchemaType typeCode,
                                              Location location, int properties)
            {
                // action() must run before level is incremented, so the element itself is judged
                // at its own depth.
                action();
                level++;
                getNextOutputter().startElement(elemName, typeCode, location, properties);
            }

            public override void startElement(NodeName elemName, SchemaType type,
                                              AttributeMap attributes, Saxon.Hej.om.NamespaceMap namespaces,
                                              Location location, int properties)
            {
                action();
                level++;
                getNextOutputter().startElement(elemName, type, attributes, namespaces, location, properties);
            }

            /**
             * Notify a namespace. Namespaces are notified <b>after</b> the startElement event, and before
             * any children for the element. The namespaces that are reported are only required
             * to include those that are different from the parent element; however, duplicates may be reported.
             * <p>A namespace must not conflict with any namespaces already used for element or attribute names.</p>
             *
             * @param prefix       the namespace prefix
             * @param namespaceUri the namespace URI
             * @param properties   Allows special properties to be passed if required
             */

            public override void @namespace(string prefix, string namespaceUri, int properties)
            {
                action();
                getNextOutputter().@namespace(prefix, namespaceUri, properties);
            }

            /**
             * Notify the end of an element
             */

            public override void endElement()
            {
                level--;
                getNextOutputter().endElement();
            }

            public override void characters(UnicodeString chars, Location location, int properties)
            {
                // The flag is ReceiverOption bit 1048576 (0x100000). A single space with that flag
                // is held back while the block is empty, so whitespace alone does not make it
                // non-empty.
                if (ReceiverOption.contains(properties, 1048576) && isEmpty() && chars.ToString().Equals(" "))
                {

                    // xsl:text element containing "[ \n]*" occurs tentatively at the start of a template
                    tentativeContent.Add(new OutputterEvent.Text(StringConstants.SINGLE_SPACE, location, properties));
                }
                else
                {
                    action();
                    getNextOutputter().characters(chars, location, properties);
                }
            }

            /**
             * Notify a comment
             *
             * @param content    The content of the comment
             * @param location   The locationId of the comment in the source, if known. Otherwise NO_LOCATION
             * @param properties Additional properties of the comment, for example {@link ReceiverOption#NO_SEPARATOR}
             * @throws XPathException if an error occurs
             */

            public override void comment(UnicodeString content, Location location, int properties)
            {
                action();
                getNextOutputter().comment(content, location, properties);
            }

            public override void attribute(NodeName attName, SimpleType typeCode, string value,
                                           Location location, int properties)
            {
                action();
                getNextOutputter().attribute(attName, typeCode, value, location, properties);
            }

            public override void append(Item item)
            {
                // Zero-length strings are not significant, so they are buffered or passed through
                // without changing the empty flag.
                if (item is StringValue && ((StringValue)item).isEmpty())
                {
                    if (isEmpty())
                    {
                        tentativeContent.Add(new OutputterEvent.Append(item, Loc.NONE, 0));
                    }
                    else
                    {
                        getNextOutputter().append(item);
                    }
                }
                else
                {
                    action();
                    getNextOutputter().append(item);
                }
            }
        }
    }
}
