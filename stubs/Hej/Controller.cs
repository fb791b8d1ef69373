// Plain stand-in for the core engine's Controller: only the members that src/ calls.
using System;
using System.IO;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using System.Collections.Generic;

namespace Saxon.Hej
{
    /// <summary>
    /// The run-time state of one execution of a query, stylesheet or validation: it holds the
    /// executable, the error reporter, the global context item and other per-run settings.
    /// Evaluating the executable needs the full engine.
    /// </summary>
    public class Controller
    {
        /// <summary>The documents loaded during the run, by absolute URI.</summary>
        public class DocumentPool
        {
            /// <summary>
            /// No member of this stub adds to this map, so the pool stays empty here:
            /// getDocumentURI always gives null and discard never removes anything, unlike the
            /// engine's pool, which records documents as they are loaded.
            /// </summary>
            private readonly Dictionary<string, TreeInfo> documentNameMap = new Dictionary<string, TreeInfo>();

            /// <summary>The URI under which the document containing the node was loaded, or null.</summary>
            public string getDocumentURI(NodeInfo n)
            {
                foreach (var entry in documentNameMap)
                {
                    if (entry.Value.getRootNode().Equals(n))
                    {
                        return entry.Key;
                    }
                }
                return null;
            }

            /// <summary>Removes a document from the pool.</summary>
            public void discard(TreeInfo doc)
            {
                string key = null;
                foreach (var entry in documentNameMap)
                {
                    if (entry.Value == doc)
                    {
                        key = entry.Key;
                    }
                }
                if (key != null)
                {
                    documentNameMap.Remove(key);
                }
            }
        }

        /// <summary>Holds the values of global variables; computing them needs the full engine.</summary>
        public class Bindery
        {
            public void setGlobalVariable(GlobalVariable binding, GroundedValue value)
            {
                throw new NotSupportedException("Global variable values: need the full engine, which this stand-in does not contain");
            }
        }

        protected internal readonly Configuration config;
        protected internal Executable executable;
        private ErrorReporter errorReporter;
        private Item globalContextItem;
        private string baseOutputURI;
        private string defaultCollection;
        private TreeModel treeModel = TreeModel.TINY_TREE;
        private TraceListener traceListener;
        private Logger traceFunctionDestination;
        private DocumentPool documentPool = new DocumentPool();
        private PathMap.PathMapRoot documentProjection;

        public Controller(Configuration config)
        {
            this.config = config;
            executable = new Executable(config);
        }

        public Controller(Configuration config, Executable executable)
        {
            this.config = config;
            this.executable = executable;
        }

        public Configuration getConfiguration()
        {
            return config;
        }

        public Executable getExecutable()
        {
            return executable;
        }

        public PipelineConfiguration makePipelineConfiguration()
        {
            PipelineConfiguration pipe = config.makePipelineConfiguration();
            pipe.setController(this);
            pipe.setErrorReporter(getErrorReporter());
            return pipe;
        }

        public XPathContextMajor newXPathContext()
        {
            return new XPathContextMajor(this);
        }

        public ErrorReporter getErrorReporter()
        {
            if (errorReporter == null)
            {
                errorReporter = config.makeErrorReporter();
            }
            return errorReporter;
        }

        /// <summary>Reports a fatal error through the error reporter, unless it has been reported already.</summary>
        public void reportFatalError(XPathException err)
        {
            if (!err.hasBeenReported())
            {
                getErrorReporter().report(new XmlProcessingException(err));
                err.setHasBeenReported(true);
            }
        }

        /// <summary>Reports a warning with an optional error code and location.</summary>
        public void warning(string message, string errorCode, Location locator)
        {
            XmlProcessingError w = new Saxon.Hej.trans.XmlProcessingIncident(message, errorCode, locator).asWarning();
            getErrorReporter().report(w);
        }

        public void setGlobalContextItem(Item contextItem)
        {
            globalContextItem = contextItem;
        }

        public Item getGlobalContextItem()
        {
            return globalContextItem;
        }

        public void setBaseOutputURI(string uri)
        {
            baseOutputURI = uri;
        }

        public string getBaseOutputURI()
        {
            return baseOutputURI;
        }

        public void setDefaultCollection(string uri)
        {
            defaultCollection = uri;
        }

        public void setModel(TreeModel model)
        {
            treeModel = model;
        }

        public TreeModel getModel()
        {
            return treeModel;
        }

        public TraceListener getTraceListener()
        {
            return traceListener;
        }

        /// <summary>
        /// No member of this stub sets the trace listener, so getTraceListener gives null and
        /// isTracing always gives false here, unlike the engine's controller, where a listener can
        /// be set.
        /// </summary>
        public bool isTracing()
        {
            return traceListener != null;
        }

        public void setTraceFunctionDestination(Logger stream)
        {
            traceFunctionDestination = stream;
        }

        public Logger getTraceFunctionDestination()
        {
            return traceFunctionDestination;
        }

        public DocumentPool getDocumentPool()
        {
            return documentPool;
        }

        public void setUseDocumentProjection(PathMap pathMap)
        {
            documentProjection = pathMap == null ? null : pathMap.getContextDocumentRoot();
        }

        /// <summary>Makes a builder for a new tree of the model in use.</summary>
        public Builder makeBuilder()
        {
            Builder b = treeModel.makeBuilder(makePipelineConfiguration());
            b.setTiming(config.isTiming());
            b.setLineNumbering(config.isLineNumbering());
            return b;
        }

        public Bindery getBindery(PackageData packageData)
        {
            throw new NotSupportedException("Global variable values: need the full engine, which this stand-in does not contain");
        }

        public void initializeController(GlobalParameterSet parameters)
        {
            throw new NotSupportedException("Initializing an execution: needs the full engine, which this stand-in does not contain");
        }

        public Func<SequenceIterator, FocusTrackingIterator> getFocusTrackerFactory(bool multithreaded)
        {
            return config.getFocusTrackerFactory(executable, multithreaded);
        }
    }
}
