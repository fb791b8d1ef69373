using System;
using System.Collections.Generic;
using Saxon.Eej.ee.parallel;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Parallel;


namespace Saxon.Eej.ee.stream
{

	/**
	 * An xsl:stream instruction. Note that this does all its work at prepareForStreaming() time.
	 * Note that the xsl:stream instruction retains the parse options computed at the time it was created,
	 * it ignores any parse options supplied via the {@link DocumentFn#processDoc} method. This is because
	 * the parse options relevant to a nested document that is loaded using doc() differ from those relevant
	 * to a document loaded using the xsl:stream instruction.
	 */
		
	public class StreamInstr : SourceDocument, Pusher {

        /// <summary>
        /// The inverted (push-driven) form of the body; null until prepareForStreaming has run.
        /// </summary>
        private Inversion action;


        /**
       * Construct an xsl:stream instruction (Saxon extension).
       *
       * @param hrefExp  expression giving the URI of the document or collection
       *                 to be processed
       * @param body     the content of the xsl:stream instruction
       * @param options  options for parsing the source document.
       */

        public StreamInstr(Expression hrefExp, Expression body, ParseOptions options)
            : base(hrefExp, body, options)
        {
        }

        /*@NotNull*/
        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextItemType)
        {

            // The effect of streaming is to set the context item to a document node with positional and
            // size attributes undefined. For the purpose of static analysis we set these to posture.striding
            var cit = getConfiguration().makeContextItemStaticInfo(NodeKindTest.DOCUMENT, false);
            // Inside the body the context is a streamed document node, so the body is analysed
            // with striding posture.
            cit.setContextPostureStriding();
            // The href is evaluated against the outer focus, so it keeps the caller's context item
            // type.
            hrefOp.optimize(visitor, contextItemType);
            bool was = visitor.isOptimizeForStreaming();
            // Streaming optimisation is switched on only for the body and restored afterwards, so
            // sibling expressions are unaffected.
            visitor.setOptimizeForStreaming(true);
            bodyOp.optimize(visitor, cit);
            visitor.setOptimizeForStreaming(was);
            return this;
        }


        /*@Nullable*/
        public Expression prepareForStreaming(PackageData pack)
        {

            Configuration config = pack.getConfiguration();
            pack.getLocalLicenseId();


            var reasons = new List<string>();
            // Returns either this instruction ready to stream, or a non-streaming replacement when
            // fallback applies.
            var failure = checkStreamability(reasons, config.isStreamabilityEnabled(), false);
            if (failure != null)
            {
                return failure;
            }
            // Inversion happens only after the streamability check passes, since a non-streamable
            // body cannot be inverted.
            action = Inversion.invertExpression(getBody(), false);

            return this;

        }


        /// <summary>
        /// Lazy and idempotent: the inversion is computed once and reused.
        /// </summary>
        public override void prepareForStreaming()
        {
            if (action == null)
            {
                prepareForStreaming(getPackageData());
            }
        }




        /*@Nullable*/
        public Expression checkStreamability(IList<String> reasons, bool enabled, bool strict)
        {

            Configuration config = getConfiguration();

            // Grounded posture is the only outcome treated as streamable here.
            bool grounded;
            if (!enabled)
            {
                reasons.Add("Streaming is disabled for this Saxon Configuration");
                grounded = false;
            }
            else
            {
                // The body is analysed assuming a striding context item of any type.
                var cit = new ContextItemStaticInfoEE(AnyItemType.getInstance(), true, Posture.STRIDING);
                cit.setStrictStreamabilityRules(strict);
                PostureAndSweep postureAndSweep = Streamability.getStreamability(getBody(), cit, reasons);
                grounded = postureAndSweep.getPosture() == Posture.GROUNDED;
                /*
                 * The xsl:stream instruction can be used with non-streamable expressions, but the
                 * following code emits a warning when given a non-streamable instruction.
                 */
                if (!grounded && reasons.Count == 0 && Streamability.isIncrementalPosture(postureAndSweep.getPosture()))
                {
                    // NOTE: checking reasons.isEmpty() and adding 'nodes' constructs is
                    // *not* clean but hopefully satisfies the incompatible use cases: (1) be
                    // quiet for RANGE_CONSUMING posture, but also (2) warn about snapshots
                    // or other grounded expressions *in a node-returning instruction* when
                    // it was the limiting factor.
                    reasons.Add(
                        "The instruction returns nodes from the streamed input document."
                    );
                }
            }

            // General reporting
            if (!grounded)
            {
                // With fallback enabled the problem is reported as a warning and a plain
                // SourceDocument is returned; otherwise it becomes a static error.
                var fallback = config.getBooleanProperty(Feature<bool>.STREAMING_FALLBACK);
                if (fallback)
                {
                    reasons.Add("Falling back to non-streaming implementation");
                }
                var sb = new Ejava.lang.StringBuilder("The body of the xsl:source-document instruction is not streamable");
                /*@NotNull*/
                foreach (var reason in reasons)
                {
                    // Each reason goes on its own bulleted line under the main message.
                    sb.append("\n  *  ").append(reason);
                }
                // The warning carries code XTSE3430 and is marked static, so the same incident
                // serves either as a warning or a thrown error.
                var urp = (XmlProcessingIncident)new XmlProcessingIncident(sb.ToString(), "XTSE3430", getLocation()).asWarning();
                urp.setStaticError(true);
                if (fallback)
                {
                    config.makeErrorReporter().report(urp);
                    // The replacement keeps the same href, body and parse options, so only the
                    // evaluation strategy changes.
                    return new SourceDocument(getHref(), getBody(), parseOptions);
                }
                else
                {
                    throw XPathException.fromXmlProcessingError(urp);
                }
            }

            return null;
        }


        public override bool mayCreateNewNodes()
        {
            // The body's special property flag decides whether new nodes may be created.
            return !getBody().hasSpecialProperty(StaticProperty.NO_NODES_NEWLY_CREATED);
        }

        public override int computeDependencies()
        {

            /*
             * This instruction has no dependencies on the focus. Note that in streaming mode the
             * instruction changes the focus, so that references to the context item, position(),
             * and last() within the instruction body do not refer to the outer focus..
             */

            return 0 |
                        getHref().getDependencies() |
                        getBody().getDependencies() & ~StaticProperty.DEPENDS_ON_FOCUS;
        }


        /**
       * Return the special properties of this expression. This will be a single-valued or empty sequence.
       *
       * @return the special properties, as defined in class {@link net.sf.saxon.om.StaticProperty}
       */

        /*@Internal*/
        protected internal override int computeSpecialProperties()
        {
            // A particular body property is translated into a fixed set of properties for this
            // instruction.
            if (getBody().hasSpecialProperty(4194304))
            {
                return 655360;
            }
            return base.computeSpecialProperties();
        }

        /*@Nullable*/
        public Inversion getAction()
        {
            return action;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            // The copy is built from copied operands with the original parse options, not options
            // from the caller.
            StreamInstr exp = new StreamInstr(getHref().copy(rebindings), getBody().copy(rebindings), parseOptions);
            exp.setRetainedStaticContext(getRetainedStaticContext());
            ExpressionTool.copyLocationInfo(this, exp);
            // The copy is prepared for streaming only when the original was; because the original
            // already passed the check, a failure here is internal.
            if (action != null)
            {
                try
                {
                    exp.prepareForStreaming(getPackageData());
                }
                catch (XPathException)
                {
                    throw new Ejava.lang.AssertionError("Failure while preparing copy of xsl:stream instruction for streaming");
                }
            }
            return exp;
        }


        /**
         * Apply this instruction using the push model (with copying)
         * @param output the destination for the results of the instruction
         * @param context the dynamic evaluation context
         * @throws XPathException if a dynamic error occurs
         */


        public override void push(Outputter output, XPathContext context)
        {
            /*
             * The optimizePipeline() method builds a pipeline of watches, with each watch registered for events
             * from the previous watch. The head of the pipeline is registered with the event generator, which
             * calls the startDocument(), startElement(), characters(), etc events. Each watch selects
             * some subset of these events to pass to the next watch in the chain, and to pass on to the destination.
             * Broadly, this pipeline is used to pass to the tail of the chain only those events needed to make it
             * do its job. These will typically be events for elements, character data, attributes, and text nodes,
             * plus startDocument, endDocument, and any others needed by the expressions used to construct those matching
             * nodes. (An unusual case is an expression such as xsl:element name="{@foo}", where evaluation of
             * the attribute foo is needed to construct any output.)
             *
             * The head of the pipeline is a StreamWatch, which has the job of turning the input event stream into a nodes
             * in a document object model. The tail of the pipeline often starts with an EventHandler, which wraps the
             * supplied destination for the output, and sends copies of the input nodes to the output destination
             * when events arrive matching the pattern defined by (for example) xsl:template match="elementname".
             *
             */

            PackageData pack = getPackageData();
            // When the package chose fallback, the ordinary non-streamed evaluation is used and no
            // watch pipeline is built.
            if (pack is StylesheetPackage && ((StylesheetPackage)pack).isFallbackToNonStreaming())
            {
                // it was reported to the ErrorListener, and we carry on
                base.push(output, context);
                return;
            }

            Controller controller = context.getController();

            XPathContextMajor c2 = context.newContext();
            // Template rules do not carry into the streamed body, so no current template rule is
            // set.
            c2.setCurrentTemplateRule(null);

            WatchManager watchManager = new WatchManager(controller.makePipelineConfiguration());
            watchManager.setXPathContext(context);
            watchManager.setOutputter(output);

            // Accumulators are registered explicitly because private ones would not otherwise be
            // found by the watch manager.
            if (getRetainedStaticContext().getPackageData().getAccumulatorRegistry() is AccumulatorRegistryEE && accumulators != null)
            {
                // register all accumulators used in this package, as private accumulators aren't visible
                // in the usual way
                AccumulatorRegistryEE.registerSelectedAccumulators(watchManager, accumulators);
            }

            // Events pass through a content detector before reaching the watches.
            Receiver contentDetector = new ContentDetector(watchManager);

            StylesheetPackage sheet = getPackageData() as StylesheetPackage;
            if ((object)sheet != null && sheet.isStripsTypeAnnotations())
            {
                // When the stylesheet strips type annotations, the stripper wraps the detector so
                // watches see untyped events.
                contentDetector = getConfiguration().getAnnotationStripper(contentDetector);
            }

            // Prepared here as well in case push is reached before prepareForStreaming was called.
            if (action == null)
            {
                prepareForStreaming(getPackageData());
            }
            // The StreamWatch, which runs the inverted body, is registered on the manager with the
            // new context.
            watchManager.addWatch(new StreamWatch(action, watchManager, c2), true);

            string href = ((AtomicValue)getHref()
                .evaluateItem(context)).getStringValue();
            /*@Nullable*/
            Uri absoluteURI = null;
            // The URI is resolved only to log it; the document is fetched using the raw href and
            // base URI.
            bool timing = controller.getConfiguration().isTiming();
            if (timing)
            {
                try
                {
                    absoluteURI = ResolveURI.makeAbsolute(href, getStaticBaseURIString());
                    controller.getConfiguration().getLogger().info("Streaming " + absoluteURI);
                }
                catch (UriFormatException) {
                    controller.getConfiguration().getLogger().info("Streaming " + href);
                }
            }
            try
            {
                // Parsing pushes events through the detector into the watches; all the work
                // happens during this call.
                DocumentFn.sendDoc(href, getStaticBaseURIString(), getPackageData(), context, getLocation(), contentDetector, parseOptions);
            }
            catch (QuitParsingException)
            {
                // An early exit during parsing is logged when timing is on and then treated as
                // normal completion.
                if (timing)
                {
                    controller.getConfiguration().getLogger().info("Streaming " + href + " : early exit ");
                }
                return;
            }

        }


        /**
         * Evaluate the expression, returning a SequenceIterator over the result sequence
         *
         * @param context the dynamic evaluation context
         * @return an iterator over the result sequence
         */

        public override SequenceIterator iterate(XPathContext context)
        {

            // Pull evaluation is built on push evaluation through an adapter.
            return new PushToPull(this, context).getIterator();

        }

        /*@NotNull*/
        public override String getExportTag()
        {
            return "stream";
        }


    }
}
