using System.Collections.Generic;

using Saxon.Api;
using Saxon.Callbacks;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.sapling;
using Saxon.Hej.serialize;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;

namespace Saxon.Eej.ee.optim
{
    /// <summary>
    /// An XQuery expression in executable form. Note that XQuery lacks the concept of separate compiling
    /// and loading of a query: an XQuery is compiled for a specific static context, which defines variables
    /// in scope and their types, and can be used only with a decentant dynamic context, which
    /// defines the values of those variables.
    ///
    /// Modified to support document projection and reporting on its behaviour.
    /// </summary>
    public class XQueryExpressionEE : XQueryExpression
    {
        private bool allowDocumentProjection = false;
        private bool isUpdating = false;
        private PathMap pathMap;

        private Inversion inversion;

        /// <summary>
        /// Create an XQueryExpression object by wrapping a Saxon expression.
        /// This method is for internal use.
        /// </summary>
        /// <param name="exp">the internal representation of the expression, after type-checking.
        /// </param>
        /// <param name="mainModule">information about the static context of the main module</param>
        /// <param name="streaming">True if the query is to be capable of streamed execution</param>
        /// <exception cref="XPathException">if the expression involves streaming and is not streamable</exception>

        public XQueryExpressionEE(Expression exp, QueryModule mainModule, bool streaming) :
            base(exp, mainModule, streaming)
        {

            Configuration config = mainModule.getConfiguration();
            if (config.isLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XSLT))
            {
                PackageData pd = mainModule.getPackageData();
                // Each StreamInstr is given the chance to replace itself with a streaming-ready
                // form. The replacement has to be spliced into the tree by hand: at the root by
                // reassigning the field, and elsewhere by finding the parent operand that holds
                // the old node.
                ExpressionTool.processExpressionTree(expression, null,
                        (expr, result) => {
                            if (expr is StreamInstr) {
                        StreamInstr si = (StreamInstr) expr;
                        Expression se = si.prepareForStreaming(pd);
                        if (se != expr) {
                            // The root has no parent expression, so it cannot be reached through
                            // operands() and must be swapped directly.
                            if (expr == expression) {
                                expression = se;
                            } else {
                                foreach (Operand o in expr.getParentExpression().operands()) {
                                    if (o.getChildExpression() == expr) {
                                        o.setChildExpression(se);
                                    }
                                }
                            }
                            // Returning true tells the tree walker the node was replaced, so it
                            // does not descend into the detached original.
                            return true;
                        }
                    }
                    return false;
                });
            }

            if (streaming && config.isLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XSLT))
            {
                // A query that never touches the context item has nothing to stream over, so
                // streaming is refused before the streamability analysis runs.
                if (!ExpressionTool.dependsOnFocus(exp))
                {
                    throw new XPathException("Streaming is not possible because the query does not use the context item");
                }
                IEnumerator<GlobalVariable> vgen = mainModule.getModuleVariables();
                while (vgen.MoveNext())
                {
                    GlobalVariable var = vgen.Current;
                    // Global variables are evaluated outside the single streamed pass. If one
                    // reads the context item, the input would need to be visited twice.
                    if (var.getBody() != null && ExpressionTool.dependsOnFocus(var.getBody()))
                    {
                        throw new XPathException("Streaming is not possible because a variable $" +
                                var.getObjectName().getDisplayName() + " depends on the context item");
                    }
                }
                // The streamability analysis appends its explanations to this list. They are only
                // reported if the query turns out to be roaming or free-ranging.
                IList<string> reasons = new List<string>();
                ItemType supplied = AnyItemType.getInstance();
                GlobalContextRequirement gcr = mainModule.getExecutable().getGlobalContextRequirement();
                if (gcr != null)
                {
                    supplied = gcr.getRequiredItemType();
                }
                // When the executable declares no required context item type, any item is assumed,
                // and the context is analysed as striding.
                ContextItemStaticInfoEE cisi = new ContextItemStaticInfoEE(supplied, false, Posture.STRIDING);
                PostureAndSweep pas = Streamability.getStreamability(expression, cisi, reasons);
                // Either a roaming posture or a free-ranging sweep means the expression may need
                // to revisit input already passed, which a single streaming pass cannot do.
                if (pas.getPosture() == Posture.ROAMING || pas.getSweep() == Sweep.FREE_RANGING)
                {
                    StringBuilder message = new StringBuilder(256);
                    message.append("Streaming is not possible. ");
                    foreach (string reason in reasons)
                    {
                        message.append(reason);
                        message.append(". ");
                    }
                    throw new XPathException(message.ToString(), "XTSE3430");
                }
                // The inversion is created only on this path. runStreamed relies on it being
                // non-null to tell that the query was compiled for streaming.
                inversion = Inversion.invertExpression(expression, false);
            }

            // The query counts as updating only if the module is declared updating and the body
            // actually is an updating expression.
            bool updating = mainModule.isUpdating() && expression.isUpdatingExpression();

            // The optimizer is obtained only for non-streamed, non-updating queries. Streamed and
            // updating queries never trigger this.
            if (config.getConfigurationProperty<bool>(Feature<bool>.GENERATE_BYTE_CODE) &&
                    config.isLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XSLT) &&
                    !streaming &&
                    !updating)
            {
                config.obtainOptimizer();
            }

            isUpdating = updating;

        }

        /**
		 * Determine if this query is an updating query
		 * @return true if this query was declared as an updating query
		 */
        public override bool isUpdateQuery()
        {
            return isUpdating;
        }

        /**
         * Indicate whether document projection should be allowed for this query. By default, it is not allowed.
         * If document projection is enabled, then the query must process the entire document from start to finish
         * as a single invocation, it must not be used to process multiple documents, and all source documents must
         * be supplied using the fn:doc() or fn:document() functions.
         * @param allowed set to true to allow document projection
         */
        public override void setAllowDocumentProjection(bool allowed)
        {
            allowDocumentProjection = allowed;
        }

        /**
         * Ask whether document projection should be allowed for this query. By default, it is not allowed.
         * If document projection is allowed, then the query must process the entire document from start to finish
         * as a single invocation, it must not be used to process multiple documents, and all source documents must
         * be supplied using the fn:doc() or fn:document() functions.
         * //@return  true to allow document projection
         */
        public override bool isDocumentProjectionAllowed()
        {
            return allowDocumentProjection;
        }

        /**
        * Get the PathMap used to determine how much of the source document to retain in a call to doc() or
         * document(), if document projection is in use.
        * @return the corresponding path map
        */

        public PathMap getPathMap()
        {
            // The map is built from the main expression once and then cached. Global variable
            // bodies are still added to it on every call, so repeated calls keep adding the same
            // paths to the same map.
            if (pathMap == null)
            {
                pathMap = new PathMap(expression);
            }

            foreach (PackageData pd in getExecutable().getPackages())
            {
                foreach (GlobalVariable var in pd.getGlobalVariableList())
                {
                    // Only variables that are actually used contribute paths, so the projected
                    // document can omit data that only unused variables would read.
                    if (!var.isUnused())
                    {
                        Expression select = var.getBody();
                        if (select != null)
                        {
                            select.addToPathMap(pathMap, null);
                        }
                    }
                }
            }
            return pathMap;
        }

        /**
         * Create a Controller and populate it with global variables and other defaults
         * from the context.
         *
         * @param env the DynamicContext, which provides the context for evaluation
         * @return the initialised Controller.
         */

        public override Controller newController(DynamicQueryContext env)
        {
            Controller controller = new Controller(executable.getConfiguration(), executable);
            // Updates need a tree model that can be modified. If the configured model is
            // immutable, the linked tree is used instead.
            if (isUpdateQuery() && !controller.getModel().isMutable())
            {
                controller.setModel(TreeModel.LINKED_TREE);
            }
            env.initializeController(controller);

            if (allowDocumentProjection)
            {
                // Projection uses the path map so that doc() and document() keep only the parts
                // the query can reach.
                controller.setUseDocumentProjection(getPathMap());
            }

            return controller;
        }

        /**
         * Evaluate the query in updating mode, and return information about the nodes that were
         * affected by the query
         *
         * @param dynamicEnv the dynamic context for the query evaluation
         * @return a list of MutableNodeInfo objects representing nodes that have been affected by
         * the update query
         * @throws XPathException if a dynamic error will occurs, or if the query is not an updating query.
         */

        public override ISet<MutableNodeInfo> runUpdate(DynamicQueryContext dynamicEnv)
        {
            // Both runUpdate overloads refuse non-updating queries before any controller is
            // created.
            if (!isUpdating)
            {
                throw new XPathException("Calling runUpdate() on a non-updating query");
            }
            Configuration config = executable.getConfiguration();
            Controller controller = newController(dynamicEnv);
            XPathContextMajor context = initialContext(dynamicEnv, controller);
            try
            {
                PendingUpdateList pul = config.newPendingUpdateList();
                // The stack frame has to be opened before evaluation, because local variables are
                // addressed by slots in stackFrameMap.
                context.openStackFrame(stackFrameMap);
                expression.evaluatePendingUpdates(context, pul);
                // Updates are only collected during evaluation. They are applied together here,
                // after the whole query has run, using the module's revalidation mode.
                pul.apply(context, mainModule.getRevalidationMode());
                return pul.getAffectedTrees();
            }
            catch (XPathException err)
            {
                // Errors are reported to the error reporter only once. Errors that were already
                // reported are rethrown unchanged.
                if (!err.hasBeenReported())
                {
                    XmlProcessingException e = new XmlProcessingException(err);
                    controller.getErrorReporter().report(e);
                }
                throw;
            }
            finally
            {
                // The trace listener is closed whether the update succeeds or fails.
                if (controller.getTraceListener() != null)
                {
                    controller.getTraceListener().close();
                }
            }
        }

        /**
         * Evaluate the query in updating mode
         *
         * @param dynamicEnv the dynamic context for the query evaluation
         * @param agent a User-Agent that is invoked for each node affected by the updating query
         * @throws XPathException if a dynamic error will occurs, or if the query is not an updating query.
         */


        public override void runUpdate(DynamicQueryContext dynamicEnv, UpdateAgent agent)
        {
            if (!isUpdating)
            {
                throw new XPathException("Calling runUpdate() on a non-updating query");
            }
            Configuration config = executable.getConfiguration();
            Controller controller = newController(dynamicEnv);
            XPathContextMajor context = initialContext(dynamicEnv, controller);
            try
            {
                PendingUpdateList pul = config.newPendingUpdateList();
                context.openStackFrame(stackFrameMap);
                expression.evaluatePendingUpdates(context, pul);
                pul.apply(context, mainModule.getRevalidationMode());
                // The agent is called once per affected tree, and only after every update has been
                // applied.
                foreach (MutableNodeInfo doc in pul.getAffectedTrees())
                {
                    agent.Invoke(doc, controller);
                }
            }
            catch (XPathException err)
            {
                if (!err.hasBeenReported())
                {
                    controller.getErrorReporter().report(new XmlProcessingException(err));
                }
                throw;
            }
            finally
            {
                if (controller.getTraceListener() != null)
                {
                    controller.getTraceListener().close();
                }
            }
        }

        /**
         * Run a query in streamed mode, with the ability to return the query result (or part of it)
         * incrementally as a supplied push-mode {@link Receiver}
         *
         * @param dynamicEnv the dynamic context for the query evaluation
         * @param source the input to the query. May be null if a context node is specified within the
         *               dynamic context
         * @param result destination for the query output; may be null if the output is written
         *               using xsl:result-document.
         * @param outputProperties properties to be used for query output. May be null if the query output
         *                         is written to an explicit Result rather than being returned as the result
         *                         of the query.
         */

        public override void runStreamed(DynamicQueryContext dynamicEnv, Source source, Result result, Properties outputProperties)
        {
            // The inversion exists only if the constructor took the streaming branch. Without it
            // there is no watch to drive.
            if (inversion == null)
            {
                throw new XPathException("Query was not compiled for streaming");
            }
            Controller controller = newController(dynamicEnv);

            XPathContextMajor context = controller.newXPathContext();
            PipelineConfiguration pipe = controller.makePipelineConfiguration();
            pipe.setHostLanguage(HostLanguage.XQUERY);

            Receiver receiver;
            // A Receiver result is written to directly. Any other Result goes through a serializer
            // built from the validated output properties.
            if (result is Receiver)
            {
                receiver = (Receiver)result;
            } else
            {
                SerializerFactory sf = context.getConfiguration().getSerializerFactory();
                Properties details = validateOutputProperties(controller, outputProperties);
                 receiver = sf.getReceiver(result, new SerializationProperties(details), pipe);
            }

            receiver.open();
            WatchManager wm = new WatchManager(pipe);
            wm.setXPathContext(context);
            wm.setOutputter(new ComplexContentOutputter(receiver));
            Watch w = new StreamWatch(inversion, wm, context);
            wm.addWatch(w, true);

            // The source events pass through the content detector into the watch manager, and the
            // StreamWatch built from the inversion evaluates the query as the events arrive.
            ContentDetector cd = new ContentDetector(wm);

            context.openStackFrame(stackFrameMap);

            // This is captured before sending. It records whether the StreamResult had no open
            // output stream, so closeStreamIfNecessary can later decide if it owns the stream it
            // created.
            bool newStream = result is StreamResult && ((StreamResult)result).getOutputStream() == null;

            try
            {

                Sender.send(source, cd, controller.getConfiguration().getParseOptions());

            } catch (QuitParsingException) {
                // no action
            } catch (XPathException e) {
                controller.reportFatalError(e);
                throw;
            }
            finally
            {
                if (controller.getTraceListener() != null)
                {
                    controller.getTraceListener().close();
                }
            }
            // The receiver is closed only after a normal or early-quit end of parsing. A fatal
            // error rethrows before this point.
            receiver.close();

            if (result is StreamResult)
            {
                closeStreamIfNecessary((StreamResult)result, newStream);
            }
        }


        /**
         * Explain the path map. The supplied expression must contain references to the global context
         * item wherever this item is used. Such references will have been allocated by constructing
         * a non-null PathMap at compile time.
         */

        public override void explainPathMap()
        {
            // The map is built here, but only a heading is logged.
            getPathMap();
            StandardLogger logger = new StandardLogger();
            logger.info("DOCUMENT PROJECTION: PATH MAP");
        }

    }


}
