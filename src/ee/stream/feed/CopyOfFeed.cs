using System.Collections.Generic;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.validate;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.stream.feed
{


    /// <summary>
    /// This class implements the behavior of the xsl:copy-of instruction - or that part of it
    /// that operates on non-node items. A sequence of such items is written (as a complete event
    /// sequence including start and end document events) to a ComplexContentOutputter, after
    /// performing any validation required.
    /// </summary>

    public class CopyOfFeed : AbsorptionFeed
    {
        ///<summary> The WatchManager of the Controller that invokes this CopyOfInstr. Used in this class for
        /// copying of accumulators rooted at the relevant node (where requested).
        /// </summary>
        private readonly WatchManager watchManager;

        /// <summary>
        /// Representation of type against which the result is to be validated,
        /// e.g. as->xs:integer
        /// </summary>
        private SchemaType type;

        /// <summary>
        /// Exception (e.g. a query-defined validation error) generated asynchronously while processing a node.
        /// If this is non-null then the feed has failed, and any additional node/item submitted (or completion request)
        /// will result in the error being reported.
        /// </summary>

        private XPathException validationError;
        /// <summary>
        /// Replaced by an outputter over a Sink once a dynamic error is reported, so later events
        /// are discarded instead of reaching the result feed.
        /// </summary>
        private ComplexContentOutputter proxy;

        /// <summary>
        /// Builds a trigger that fires on nodes matching the selection pattern and hands each one
        /// to a new CopyOfFeed writing to the given result feed.
        /// </summary>
        public static Trigger getWatch(ItemFeed result, Pattern selection, WatchManager wm, XPathContext context)
        {
            CopyOfFeed feed = new CopyOfFeed(wm, result, context);
            Trigger trigger = new Trigger(selection, feed, context);
            trigger.setPipelineConfiguration(wm.getPipelineConfiguration());
            return trigger;
        }

        private bool copyNamespaces = true;
        private bool copyAccumulators = true;

        private int validation = Validation.PRESERVE;

        /// <summary>
        /// Events sent to this feed are not written to the proxy; they go to the next outputter.
        /// The proxy wraps a StreamingSequenceWriter over the result feed.
        /// </summary>
        public CopyOfFeed(WatchManager watchManager, ItemFeed result, XPathContext context) : base(result, context)
        {
            this.watchManager = watchManager;
            Receiver receiver = new StreamingSequenceWriter(getPipelineConfiguration(), result);
            proxy = new ComplexContentOutputter(receiver);
        }
        /// <summary>
        /// A failed feed always reports an error on close, preferring the recorded validation
        /// error, so a failure raised while copying cannot be lost when the copy finishes.
        /// </summary>
        public override void close()
        {
            if (hasFailed())
            {
                if (validationError != null)
                {
                    dynamicError(validationError);
                }
                else
                {
                    dynamicError(new XPathException("Streamed copy-of has failed. A validation error, perhaps?)"));
                }
            }
            base.close();
        }

        public void setCopyNamespaces(bool copy)
        {
            copyNamespaces = copy;
        }

        public void setCopyAccumulators(bool copy)
        {
            copyAccumulators = copy;
        }

        /**
         * Say that type annotations will be copied; validation = PRESERVE by default. This
         * method is used if the xsl:copy-of instruction was invoked with a validation option
         * (strict, lax, preserve) or a type option as->xs:integer. If validation is not preserve
         * or type != null, then the code will need to re-validate nodes that are streamed in.
         * @param validation validation mode as defined in {@link net.sf.saxon.lib.Validation}
         * @param type   the schema type as a {@link net.sf.saxon.type.SimpleType}
         */

        public void setValidationOptions(int validation, SchemaType type)
        {
            this.validation = validation;
            this.type = type;
        }

        /// <summary>
        /// Each selected node gets its own pending action, and the copy is only materialized when
        /// that action is delivered.
        /// </summary>
        protected internal override PendingItem makePendingItem(int sequenceNr, FleetingParentNode node)
        {
            return new PendingCopyAction(this, sequenceNr, node);
        }

        /**
         * Process a grounded item. If it's an attribute node, we can't just deliver the attribute on its
         * own, so we copy it to a parentless node. If type or validation options are set, wrap
         * elements or documents or (for attribute nodes) typed values in a validator. We need to do this
         * because we are doing the validation at the time of the copy, before the node's base URI is known.
         *
         * @param item the original item
         * @return the item to be copied, perhaps wrapped in a validation filter
         */

        protected internal override Sequence processGroundedItem(Item item)
        {
            // this code typically returns a node tree or (for atomic values) an XdmAtomicValue
            Location loc = Loc.NONE;
            if (item is NodeInfo)
            {
                int nodeKind = ((NodeInfo)item).getNodeKind();
                switch (nodeKind)
                {
                    // An attribute cannot be passed on without a parent, so it is rebuilt as a
                    // parentless Orphan carrying the same name, string value and annotation.
                    case Type.ATTRIBUTE:
                        {
                            NodeInfo node = (NodeInfo)item;
                            Orphan attNode = new Orphan(getContext().getConfiguration());
                            attNode.setNodeKind((short)node.getNodeKind());
                            attNode.setNodeName(NameOfNode.makeName(node));
                            attNode.setStringValue(item.getUnicodeStringValue());
                            attNode.setTypeAnnotation(node.getSchemaType());
                            // With validation PRESERVE and no type, the original annotation is
                            // kept. Otherwise it is replaced by the result of validating the
                            // attribute.
                            if (validation != Validation.PRESERVE || type != null)
                            {
                                // Only a simple type can annotate an attribute, so a complex type
                                // fails with XTTE1535 before the cast to SimpleType below.
                                if (type != null && !type.isSimpleType())
                                {
                                    throw new XPathException(
                                        "When copying an attribute with schema validation, the requested type must not be a complex type",
                                        "XTTE1535", getExpression().getLocation());
                                }
                                SchemaType annotation =
                                    CopyOf.validateAttribute(node, (SimpleType)type, validation, getContext());
                                attNode.setTypeAnnotation(annotation);
                            }

                            return attNode;
                        }

                    case Type.ELEMENT:
                    case Type.DOCUMENT:
                        // With copyNamespaces off and no validation requested, the namespace-free
                        // copy is taken directly.
                        if (!copyNamespaces && validation == Validation.PRESERVE && type == null)
                        {
                            SequenceCollector seq2 = new SequenceCollector(getPipelineConfiguration());
                            ((NodeInfo)item).copy(seq2, 0, loc);
                            return seq2.getFirstItem();
                        }
                        else if (validation != Validation.PRESERVE || type != null)
                        {
                            NodeInfo node = (NodeInfo)item;
                            ParseOptions options = new ParseOptions();
                            options.setSchemaValidationMode(validation);
                            options.setTopLevelType(type);
                            Configuration config = getPipelineConfiguration().getConfiguration();
                            SequenceCollector seq2 = new SequenceCollector(getPipelineConfiguration());
                            Receiver val;
                            // A document is validated as a whole against its base URI. An element
                            // needs its own name as the top-level element so the validator can
                            // choose its declaration.
                            if (nodeKind == Type.DOCUMENT)
                            {
                                val = config.getDocumentValidator(seq2, node.getBaseURI(), options, loc);
                            }
                            else
                            {
                                options.setTopLevelElement(NameOfNode.makeName(node).getStructuredQName());
                                val = config.getElementValidator(seq2, options, loc);
                            }

                            // The copy is pushed through the validator, so the collected tree
                            // carries the annotations it assigns.
                            node.copy(val, copyNamespaces ? 2 : 0, loc);
                            return seq2.getFirstItem();
                        }

                        // Elements and documents that need neither namespace stripping nor
                        // validation fall through and are returned unchanged, as are all other
                        // node kinds and atomic values.
                        break;

                    default:
                        break;
                }
            }

            return item;
        }
        /**
         * Report a dynamic error using error information contained in the error
         * object.
         *
         * @param error an object describing the error
         */

        public override void dynamicError(XPathException error)
        {
            // After the error is recorded, later output is sent to a Sink, so a failed copy writes
            // nothing more downstream.
            base.dynamicError(error);
            proxy = new ComplexContentOutputter(new Sink(getPipelineConfiguration()));
        }

        public override void startDocument(int properties)
        {
            getNextOutputter().startDocument(properties);
        }

        public override void endDocument()
        {
            getNextOutputter().endDocument();
        }

        public override void setUnparsedEntity(string name, string systemID, string publicID)
        {
            getNextOutputter().setUnparsedEntity(name, systemID, publicID);
        }

        public override void startElement(
            NodeName elemName, SchemaType typeCode, Location location, int properties)
        {
            getNextOutputter().startElement(elemName, typeCode, location, properties);
        }

        public override void @namespace(string prefix, string namespaceUri, int properties)
        {
            getNextOutputter().@namespace(prefix, namespaceUri, properties);
        }

        public override void attribute(NodeName attName, SimpleType typeCode,
            string value, Location location, int properties)
        {
            getNextOutputter().attribute(attName, typeCode, value, location, properties);
        }

        public override void startContent()
        {
            getNextOutputter().startContent();
        }

        public override void endElement()
        {
            getNextOutputter().endElement();
        }

        public override void characters(UnicodeString chars, Location location, int properties)
        {
            getNextOutputter().characters(chars, location, properties);
        }

        public override void processingInstruction(string name, UnicodeString data, Location location, int properties)
        {
            getNextOutputter().processingInstruction(name, data, location, properties);
        }

        public override void comment(UnicodeString content, Location location, int properties)
        {
            getNextOutputter().comment(content, location, properties);
        }

        public override void startElement(
            NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
            Location location, int properties)
        {
            getNextOutputter().startElement(elemName, type, attributes, namespaces, location, properties);
        }

        /// <summary>
        /// A PendingCopyAction represents a variable binding that is waiting to be completed: waiting,
        /// typically, for a downstream pipeline to finish building a variable value. For we don't actually
        /// perform the copy until the last possible moment
        /// </summary>
        private class PendingCopyAction : PendingItem
        {
            private TinyBuilder builder;
            private Receiver destination;
            private readonly FleetingParentNode rootOfCopy;
            public readonly CopyOfFeed feed;

            public PendingCopyAction(CopyOfFeed feed, int sequence, FleetingParentNode node) : base(sequence)
            {
                this.feed = feed;
                this.rootOfCopy = node;


                PipelineConfiguration pipe = feed.getPipelineConfiguration();
                // With nothing waiting ahead in the queue and a consumer that takes events
                // directly, the copy streams straight through with no temporary tree. In that case
                // deliver() returns an empty sequence.
                if (feed.valuesReadyToBeOutput.Count == 0 &&
                    (feed.getResultFeed() is DecomposingFeed || feed.getResultFeed() is ComplexNodeEventFeed))
                {
                    // special case where this is copy-of is the last part of the pipeline and
                    // no grounding is required
                    Outputter next = feed.getNextOutputter();
                    // The downstream outputter must not be opened or closed per copy, so those two
                    // calls are swallowed.
                    destination = new PassThroughOutputter(next);
                }
                else
                {
                    // we build a tiny tree to hold the copied nodes, and when the tree is complete, we can
                    // then evaluate the formerly postponed grounding actions.
                    builder = new TinyBuilder(pipe);
                    // Tree statistics for temporary trees let later builders size their buffers.
                    builder.setStatistics(pipe.getConfiguration().getTreeStatistics().TEMPORARY_TREE_STATISTICS);
                    destination = builder;
                    // Accumulator values are captured while the tree is built, because the
                    // streamed source cannot be revisited afterwards.
                    if (feed.copyAccumulators)
                    {
                        // Insert an accumulator processor between the CopyOf stream and the temporary tree builder
                        destination = new AccumulatorCopier(feed.watchManager, builder, builder);
                    }
                }
            }

            /// <summary>
            /// Filters are layered outermost-first, so events pass through the validator, then the
            /// namespace filter, then the destination. Returns null when an element validator
            /// cannot be created; the error has already been reported to the feed.
            /// </summary>
            public override Receiver getGatherer()
            {
                Receiver destination = this.destination;

                // Insert namespace filter if requested

                if (!feed.copyNamespaces)
                {
                    // Each element keeps only the bindings its own name and its attribute names
                    // need.
                    destination = new NamespaceFilter(destination);
                }

                // Wrap nodes in a validator if validation or type conversion is requested

                if (feed.validation != Validation.PRESERVE || feed.type != null)
                {
                    ParseOptions options = new ParseOptions();
                    options.setSchemaValidationMode(feed.validation);
                    options.setTopLevelType(feed.type);
                    Configuration config = feed.getPipelineConfiguration().getConfiguration();
                    Location loc = feed.getExpression() != null ? feed.getExpression().getLocation() : Loc.NONE;
                    Receiver val;
                    // Document roots are validated with their base URI. Elements are validated
                    // with their name set as the top-level element.
                    if (rootOfCopy.getNodeKind() == Type.DOCUMENT)
                    {
                        val = config.getDocumentValidator(destination, rootOfCopy.getBaseURI(), options, loc);
                        destination = new ComplexContentOutputter(val);
                    }
                    else
                    {
                        options.setTopLevelElement(NameOfNode.makeName(rootOfCopy).getStructuredQName());
                        try
                        {
                            val = config.getElementValidator(destination, options, loc);
                            destination = new ComplexContentOutputter(val);
                        }
                        catch (XPathException err)
                        {
                            feed.dynamicError(err);
                            return null;
                        }
                    }

                    // A private copy of the pipeline configuration keeps the FirstErrorReporter
                    // from replacing the reporter on the feed's shared configuration.
                    PipelineConfiguration pipe = new PipelineConfiguration(feed.getPipelineConfiguration());
                    pipe.setErrorReporter(new FirstErrorReporter(feed));
                    destination.setPipelineConfiguration(pipe);

                    // Wrapped so that errors raised by downstream events go to the error reporter
                    // instead of propagating into the streaming pass.
                    destination = new CatchingReceiver(destination, pipe.getErrorReporter());
                }

                return destination;
            }

            /// <summary>
            /// Fails if any error was recorded while gathering, even one raised after this item's
            /// events were complete.
            /// </summary>
            public override Sequence deliver()
            {
                if (feed.hasFailed())
                {
                    if (feed.validationError != null)
                    {
                        throw feed.validationError;
                    }

                    throw new XPathException("Streamed copy-of has failed. Perhaps a validation error?");
                }

                // A null builder means events went straight downstream, so there is nothing to
                // return here.
                if (builder != null)
                {
                    return builder.getCurrentRoot();
                }
                else
                {
                    return EmptySequence.getInstance();
                }
            }

            /**
             * Roll back the pending action, performing any work of undoing the effects of already-computed values
             * in the case where the consumer of those values has signalled that they are no longer needed
             */

            public override void rollback()
            {
                // not needed
            }

            /// <summary>
            /// Passes events straight on to the next outputter, ignoring open and close
            /// </summary>
            private class PassThroughOutputter : ProxyOutputter
            {
                public PassThroughOutputter(Outputter next) : base(next)
                {
                }

                public override void open()
                {
                }

                public override void close()
                {
                }
            }

            /// <summary>
            /// Replaces the namespaces of each element by those used in the names of the element and its attributes
            /// </summary>
            private class NamespaceFilter : ProxyReceiver
            {
                public NamespaceFilter(Receiver next) : base(next)
                {
                }

                public override void startElement(
                    NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                    Location location,
                    int properties)
                {
                    // Starts from an empty map, so inherited and unused declarations are dropped.
                    // The default namespace is kept only when the element name has no prefix.
                    NamespaceMap newNamespaces = NamespaceMap.emptyMap();
                    // A name with no namespace needs no binding.
                    if (elemName.getURI().Length != 0)
                    {
                        newNamespaces = newNamespaces.put(elemName.getPrefix(), elemName.getURI());
                    }

                    foreach (AttributeInfo att in attributes)
                    {
                        NodeName name = att.getNodeName();
                        if (name.getURI().Length != 0)
                        {
                            newNamespaces = newNamespaces.put(name.getPrefix(), name.getURI());
                        }
                    }

                    base.startElement(elemName, type, attributes, newNamespaces, location, properties);
                }
            }

            /// <summary>
            /// Records the first validation error on the feed and reports it as a dynamic error
            /// </summary>
            private class FirstErrorReporter : ErrorReporter
            {
                private readonly CopyOfFeed feed;
                private int errorCount = 0;

                public FirstErrorReporter(CopyOfFeed feed)
                {
                    this.feed = feed;
                }

                public void report(XmlProcessingError error)
                {
                    if (!error.isWarning())
                    {
                        // Later errors are counted but ignored, so validationError always holds
                        // the first one.
                        if (errorCount++ == 0)
                        {
                            // report only the first error
                            feed.validationError = XPathException.fromXmlProcessingError(error);
                            try
                            {
                                // dynamicError may throw. The error is already recorded for
                                // close() and deliver(), so the exception is discarded here.
                                feed.dynamicError(feed.validationError);
                            }
                            catch (XPathException)
                            {
                                // no action
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// AccumulatorCopier is a <code>ProxyReceiver</code> that sits in the output pipeline for operations
        /// such as the <code>xsl:copy-of</code> instruction, copying in a collated event stream. It forwards
        /// events to the next receiver, left unchanged, and also copies events to any registered accumulators
        /// that are watching the relevant elements.
        /// </summary>
        public class AccumulatorCopier : ProxyReceiver
        {
            /// <summary>
            /// Taken from the watch manager at each start tag and decremented at the end tag. It
            /// picks the pre-descent value belonging to the element being closed.
            /// </summary>
            internal int depth;

            private readonly WatchManager watchManager;

            private readonly TinyBuilder builder;

            private readonly IDictionary<Accumulator, CopiedAccumulatorData> dataMap = new Dictionary<Accumulator, CopiedAccumulatorData>();

            /// <summary>
            /// Create an AccumulatorCopier
            /// </summary>
            /// <param name="watchManager">The watch manager, which contains details of the accumulators in use</param>
            /// <param name="next">The next Receiver in the pipeline</param>
            /// <param name="builder">The TinyBuilder that the nodes are being copied to</param>
            public AccumulatorCopier(WatchManager watchManager, Receiver next, TinyBuilder builder)
                : base(next)
            {
                this.builder = builder;
                this.watchManager = watchManager;
                // One data holder for each accumulator watched when the copier is created.
                MultiAccumulatorWatch mWatch = watchManager.getMultiAccumulatorWatch();
                if (mWatch != null)
                {
                    foreach (AccumulatorWatch aWatch in mWatch.getAccumulatorMap().Values)
                    {
                        MapUtils.Put(dataMap, aWatch.getAccumulator(), new CopiedAccumulatorData(aWatch.getAccumulator()));
                    }
                }
            }

            /**
     * Notify the start of an element
     *
     * @param elemName   the name of the element node
     * @param type       the type annotation of the element node
     * @param attributes the attributes of this element node
     * @param namespaces the namespace bindings of this element node
     * @param location   an object providing information about the module, line, and column where the node originated
     * @param properties additional properties relevant to the event
     */
            public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
            {
                base.startElement(elemName, type, attributes, namespaces, location, properties);
                // Read after forwarding the event, so the value reflects the watch manager's depth
                // for this element.
                depth = watchManager.getDepth();
            }

            /**
     * Notify the end of an element, and record the accumulator values for the element just completed.
     */
            public override void endElement()
            {
                base.endElement();
                depth--;
                // The builder has already finished the element, so this is the node that the
                // values are attached to.
                TinyNodeImpl lastElement = builder.getLastCompletedElement();
                MultiAccumulatorWatch mWatch = watchManager.getMultiAccumulatorWatch();
                if (mWatch != null)
                {
                    foreach (AccumulatorWatch aWatch in mWatch.getAccumulatorMap().Values)
                    {
                        Accumulator acc = aWatch.getAccumulator();
                        // The value is looked up per accumulator in dataMap, which assumes the
                        // watch set has not grown since construction. An accumulator added later
                        // would yield a null here.
                        MapUtils.Get(dataMap, acc).addValues(lastElement, aWatch.getPreDescentValueAtDepth(depth), aWatch.getPostDescentValue(null));
                    }
                }

            }

            /// <summary>
            /// Register the accumulator values collected for the copied tree with the accumulator manager
            /// </summary>
            /// <exception cref="XPathException"/>

            public override void close()
            {
                base.close();
                Controller controller = watchManager.getPipelineConfiguration().getController();
                // Accumulator data can only be registered with an XSLT controller. With any other
                // controller the collected values are dropped.
                if (controller is XsltController)
                {
                    AccumulatorManager manager = ((XsltController)controller).getAccumulatorManager();
                    TreeInfo treeInfo = builder.getTree();
                    MultiAccumulatorWatch mWatch = watchManager.getMultiAccumulatorWatch();
                    if (mWatch != null)
                    {
                        // Data is registered per accumulator for the finished tree. The loop that
                        // follows registers the same entries again from dataMap.
                        foreach (Accumulator acc in MapUtils.KeySet(mWatch.getAccumulatorMap()))
                        {
                            manager.addAccumulatorData(treeInfo, acc, MapUtils.Get(dataMap, acc));
                        }
                    }

                    foreach (CopiedAccumulatorData accData in dataMap.Values)
                    {
                        manager.addAccumulatorData(treeInfo, accData.getAccumulator(), accData);
                    }
                }



            }

        }

        /// <summary>
        /// An implementation of <code>IAccumulatorData</code> that is used for the result tree constructed
        /// by the <code>xsl:copy-of[/node()]</code> instruction, so that this tree can be used as an argument
        /// to the <code>snapshot()</code> function
        /// </summary>
        private class CopiedAccumulatorData : IAccumulatorData
        {
            private readonly Accumulator accumulator;
            /// <summary>
            /// Values are keyed by TinyTree node number, which is only meaningful within the one
            /// copied tree.
            /// </summary>
            private readonly IntHashMap<Sequence> preDescentValues = new IntHashMap<Sequence>();
            private readonly IntHashMap<Sequence> postDescentValues = new IntHashMap<Sequence>();

            public CopiedAccumulatorData(Accumulator acc)
            {
                accumulator = acc;
            }

            public void addValues(TinyNodeImpl node, Sequence preDescent, Sequence postDescent)
            {
                preDescentValues.put(node.getNodeNumber(), preDescent);
                postDescentValues.put(node.getNodeNumber(), postDescent);
            }

            public Accumulator getAccumulator()
            {
                return accumulator;
            }

            /// <summary>
            /// The node must belong to the copied tiny tree. A node that has no recorded values
            /// returns null.
            /// </summary>
            public Sequence getValue(NodeInfo node, bool postDescent)
            {
                int nr = ((TinyNodeImpl)node).getNodeNumber();
                return postDescent ? postDescentValues.@get(nr) : preDescentValues.@get(nr);
            }

        }



    }
}
