// Plain stand-in for the core engine's XQueryExpression (a compiled query): only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;

namespace Saxon.Hej.query
{
    /// <summary>
    /// A compiled query: its body expression, the executable that holds its globals and its main module.
    /// Running it is engine work.
    /// </summary>
    public class XQueryExpression
    {
        protected Expression expression;
        protected Executable executable;
        protected QueryModule mainModule;
        protected SlotManager stackFrameMap;

        public XQueryExpression(Expression exp, QueryModule mainModule, bool streaming)
        {
            expression = exp;
            this.mainModule = mainModule;
            executable = mainModule.getExecutable();
        }

        public Executable getExecutable()
        {
            return executable;
        }

        public QueryModule getMainModule()
        {
            return mainModule;
        }

        /// <summary>Run the query, returning an iterator over its result.</summary>
        public SequenceIterator iterator(DynamicQueryContext env)
        {
            throw new NotSupportedException("XQuery evaluation: needs the full engine, which this stand-in does not contain");
        }

        public virtual bool isUpdateQuery()
        {
            return false;
        }

        public virtual void setAllowDocumentProjection(bool allowed)
        {
            if (allowed)
            {
                throw new NotSupportedException("document projection: needs the full engine, which this stand-in does not contain");
            }
        }

        public virtual bool isDocumentProjectionAllowed()
        {
            return false;
        }

        /// <summary>Make a controller for running the query, set up from the dynamic context.</summary>
        public virtual Controller newController(DynamicQueryContext env)
        {
            Controller controller = new Controller(executable.getConfiguration(), executable);
            env.initializeController(controller);
            return controller;
        }

        /// <summary>Make the initial dynamic context for running the query under a controller.</summary>
        protected XPathContextMajor initialContext(DynamicQueryContext dynamicEnv, Controller controller)
        {
            throw new NotSupportedException("XQuery evaluation: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Check the serialization properties supplied for the query's output.</summary>
        protected Properties validateOutputProperties(Controller controller, Properties outputProperties)
        {
            throw new NotSupportedException("checking serialization properties: needs the full engine, which this stand-in does not contain");
        }

        public virtual ISet<MutableNodeInfo> runUpdate(DynamicQueryContext dynamicEnv)
        {
            throw new NotSupportedException("updating queries: needs the full engine, which this stand-in does not contain");
        }

        public virtual void runUpdate(DynamicQueryContext dynamicEnv, UpdateAgent agent)
        {
            throw new NotSupportedException("updating queries: needs the full engine, which this stand-in does not contain");
        }

        public virtual void runStreamed(DynamicQueryContext dynamicEnv, Source source, Result result, Properties outputProperties)
        {
            throw new NotSupportedException("streamed queries: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Close the output stream of a result when the serializer opened it.</summary>
        protected void closeStreamIfNecessary(StreamResult result, bool mustClose)
        {
            if (mustClose && result.getOutputStream() != null)
            {
                result.getOutputStream().Close();
            }
        }

        public virtual void explainPathMap()
        {
            throw new NotSupportedException("path maps for document projection: needs the full engine, which this stand-in does not contain");
        }
    }
}
