using System;
using System.Collections.Generic;
using Saxon.Eej.ee.parallel;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Parallel;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// StreamingAdjunct for the xsl:merge-action instruction
    /// </summary>
    public class MergeInstrAdjunct : StreamingAdjunct
    {

        /**
     * Check the streamability of an individual merge source (xsl:merge-source element)
     *
     * @param mergeSource the MergeSource derived from the xsl:merge-action instruction
     * @param config the configuration
     * @throws XPathException if problems arise indicating that there are dependencies between the {@code for-each-source}
     * and {@code select} attribute expressions in the xsl:merge-source element.
     */
        public static void checkStreamability(MergeInstr.MergeSource mergeSource, Configuration config)
        {
            string streamabilityOption = config.getConfigurationProperty<string>(Feature<string>.STREAMABILITY);
            bool streaming = true;
            IList<string> reasons = new List<string>();

            // With streaming switched off in the configuration, the source is treated as not
            // streamable. The fallback setting below decides whether that is a warning or a static
            // error.
            if (streamabilityOption.Equals("off"))
            {
                reasons.Add("Streaming is disabled at the Saxon Configuration level");
                streaming = false;
            }
            else
            {
                // The select is judged as if its context item were a document node in striding
                // posture.
                ContextItemStaticInfoEE info = new ContextItemStaticInfoEE(NodeKindTest.DOCUMENT, false, Posture.STRIDING);

                Expression select = mergeSource.getRowSelect();
                Expression snap;
                // A select already wrapped in snapshot() is unwrapped for analysis. Otherwise the
                // wrapped form is stored back on the merge source, so a later call finds the
                // snapshot call and does not wrap it twice.
                if (select.isCallOn(typeof(SnapshotFn)))
                {
                    snap = select;
                    select = ((SystemFunctionCall)select).getArg(0);
                }
                else
                {
                    snap = SystemFunction.makeCall("snapshot", select.getRetainedStaticContext(), mergeSource.getRowSelect());
                    mergeSource.setRowSelect(snap);
                }
                // Only the unwrapped select must be striding. The snapshot wrapper is analysed
                // afterwards, only to obtain its inversion.
                PostureAndSweep pas = Streamability.getStreamability(select, info, reasons);
                if (pas.getPosture() != Posture.STRIDING)
                {
                    streaming = false;
                    reasons.Add("The select expression for the merge source is not striding");
                }
                else
                {
                    // also try to invert the snapshot() expression (not allowed to fail, but
                    // we need the inverted expression) set forGrouping = false because we want
                    // to calculate the merge key values
                    Streamability.getStreamability(snap, info, reasons);
                    // MergePusher casts this value to Inversion, so this branch must have run
                    // before a source is pushed.
                    mergeSource.invertedAction = Inversion.invertExpression(snap, false);
                }
            }

            if (!streaming)
            {
                // With fallback enabled the reasons become a warning and the source runs
                // unstreamed. Without it, the same reasons are raised as static error XTSE3430.
                if (config.getBooleanProperty(Feature<bool>.STREAMING_FALLBACK))
                {
                    StringBuilder sb = new StringBuilder(120);
                    sb.append("Executing without streaming. ");
                    foreach (string reason in reasons)
                    {
                        sb.append(reason + ". ");
                    }
                    config.makeErrorReporter().report(new XmlProcessingIncident(sb.ToString()).asWarning());
                    mergeSource.streamable = false;
                }
                else
                {
                    StringBuilder sb = new StringBuilder(120);
                    sb.append("Streaming requested for xsl:merge, but the construct is not streamable. ");
                    foreach (string reason in reasons)
                    {
                        sb.append(reason + ". ");
                    }
                    XPathException err = new XPathException(sb.ToString(), "XTSE3430");
                    err.setIsStaticError(true);
                    throw err;
                }
            }
        }

        /// <summary>
        /// The first merge source that fails a check returns roaming and free-ranging at once, so
        /// only that one reason is recorded.
        /// </summary>
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            MergeInstr mi = (MergeInstr)getExpression();
            foreach (MergeInstr.MergeSource ms in mi.getMergeSources())
            {
                if (ms.getForEachItem() != null)
                {
                    PostureAndSweep psItem = Streamability.getStreamability(ms.getForEachItem(), contextInfo, reasons);
                    if (!psItem.Equals(PostureAndSweep.GROUNDED_AND_MOTIONLESS))
                    {
                        reasons.Add("The for-each-item expression, if present, must be grounded and motionless");
                        return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                    }
                }
                if (ms.getForEachSource() != null)
                {
                    PostureAndSweep psItem = Streamability.getStreamability(ms.getForEachSource(), contextInfo, reasons);
                    if (!psItem.Equals(PostureAndSweep.GROUNDED_AND_MOTIONLESS))
                    {
                        reasons.Add("The for-each-source expression, if present, must be grounded and motionless");
                        return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                    }
                }
                // With neither attribute present, the select is evaluated directly against this
                // context, so it must itself be grounded and motionless.
                if (ms.getForEachItem() == null && ms.getForEachSource() == null)
                {
                    PostureAndSweep psItem = Streamability.getStreamability(ms.getRowSelect(), contextInfo, reasons);
                    if (!psItem.Equals(PostureAndSweep.GROUNDED_AND_MOTIONLESS))
                    {
                        reasons.Add("If neither of the attributes for-each-item or for-each-source is present, the select expression must be grounded and motionless");
                        return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                    }
                }
            }
            return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
        }



        /**
         * Construct a list of iterators over the individual merge source streams, from the supplied Pusher for the source
         * documents. The Pusher (that is, its {@code push()} method) is invoked, delivering the lazily constructed iterator
         * to a {@code TransformerAgent}
         *
         * @param ms    the MergeSource object, defining one of the input streams being merged
         * @param pd    the PackageData for the stylesheet package
         * @param c1    the XPathContext at the point of evaluation of the merge (caller context from which the call stack is copied)
         * @return a list containing, for each input stream, a ContextMappingIterator in which each item in the input sequence has
         * the merge key values for that item available on request within the resulting iterator
         * @throws XPathException if a dynamic error occurs in evaluating XPath expressions on the MergeSource, or an error occurs
         * when reading a document supplied to the fn:doc() function.
         */
        public static IList<ContextMappingIterator> makeSourceIterators(
                MergeInstr.MergeSource ms, PackageData pd, XPathContext c1)
        {
            // One iterator per item of the for-each-source expression, which is iterated without a
            // null check. An empty for-each-source yields an empty list.
            IList<ContextMappingIterator> iters = new List<ContextMappingIterator>();
            // Take each item in the for-each-source expression, it represents one stream to be merged
            // For each item of the for-each-source, evaluate the rest of the xsl:merge-source element contents
            SequenceIterator it = ms.getForEachSource().iterate(c1);
            Item item;
            while ((item = it.next()) != null)
            {
                // We need to set up the sources every time because the accumulator context may change
                ParseOptions options = new ParseOptions(c1.getConfiguration().getParseOptions());
                options.setSchemaValidationMode(ms.validation);
                options.setTopLevelType(ms.schemaType);
                options.setApplicableAccumulators(ms.accumulators);

                // The item's string value becomes the document reference passed with ms.baseURI to
                // DocumentFn.sendDoc.
                string baseURI = item.getStringValue();

                Pusher pusher = new MergePusher(ms, pd, baseURI, options);

                // Start the thread that pushes events on this source
                SequenceIterator push = new PushToPull(pusher, c1).getIterator();

                // Set up a context on this thread that can be used to read from this stream
                XPathContext c3 = c1.newMinorContext();

                // set the initial item
                c3.trackFocus(push);

                // determine the merge key values for each item in each sequence
                MergeInstr.MergeKeyMappingFunction addMergeKeys = new MergeInstr.MergeKeyMappingFunction(c3, ms);
                // Merge keys are computed in c3, whose focus tracks the items delivered by the
                // PushToPull iterator.
                ContextMappingIterator mapIter = new ContextMappingIterator(
                        (XPathContext it) => addMergeKeys.map(it), c3);
                iters.Add(mapIter);
            }

            return iters;
        }


        /// <summary>
        /// Pusher class for streaming of merge sources - used to deliver a stream of merge keys with their associated items 
        /// to a minor thread on which the rest of the processing can continue
        /// </summary>
        public class MergePusher : Pusher
        {
            private MergeInstr.MergeSource ms;
            private PackageData pd;
            private string href;
            private ParseOptions options;

            public MergePusher(MergeInstr.MergeSource ms, PackageData pd, string href, ParseOptions options)
            {
                this.ms = ms;
                this.pd = pd;
                this.href = href;
                this.options = options;
            }

            public void push(Outputter output, XPathContext context)
            {
                // We push the merge streams in parallel threads using Streaming. This involves
                // evaluating the select expressions of those streams and delivering the results to
                // the TransformAgent.

                Controller controller = context.getController();
                // A new major context with no current template rule, so the streamed action does
                // not see the caller's template rule.
                XPathContextMajor context2 = context.newContext();
                context2.setCurrentTemplateRule(null);
                PipelineConfiguration pipe = controller.makePipelineConfiguration();
                pipe.setXPathContext(context);
                WatchManager watchMgr = new WatchManager(pipe);
                watchMgr.setXPathContext(context);
                // Everything the watches produce goes to the supplied outputter, which feeds the
                // pulling side of this stream.
                watchMgr.setOutputter(output);

                // add any required accumulator watches
                if (pd.getAccumulatorRegistry() != null && ms.accumulators != null)
                {
                    AccumulatorRegistryEE.registerSelectedAccumulators(watchMgr, ms.accumulators);
                }

                Receiver emitter = watchMgr;
                // When the stylesheet package strips type annotations, events pass through the
                // stripper before the watch manager sees them.
                if (pd is StylesheetPackage && ((StylesheetPackage)pd).isStripsTypeAnnotations())
                {
                    emitter = pd.getConfiguration().getAnnotationStripper(emitter);
                }

                // The inverted select from checkStreamability drives the watch. Passing true asks
                // the manager to verify the watch as it is added.
                watchMgr.addWatch(new StreamWatch((Inversion)ms.invertedAction, watchMgr, context2), true);

                // Reading the document produces every event on this stream, so the push lasts for
                // one complete read of the document.
                DocumentFn.sendDoc(href, ms.baseURI, pd, context, ms.location, emitter, options);
            }
        }

    }
}
