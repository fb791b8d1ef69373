using Saxon.Ejava.lang;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Impl.Helpers;
using Saxon.Impl.Parallel;
using Console = System.Console;

namespace Saxon.Eej.ee.parallel
{
    public class MultithreadedForEach : ForEach 
    {
        /// <summary>
        /// The containsTailCall argument is ignored; false is always passed to the base class.
        /// </summary>
        public MultithreadedForEach(Expression select, Expression action, bool containsTailCall, Expression threads) :
            base(select, action, false, threads)
        {
        }

        public override bool isMultiThreaded(Hej.Configuration config)
        {
            return true;
        }

        /**
     * Optimize the expression
     *
     * @param visitor     an expression visitor
     * @param contextInfo the static context item
     * @return the optimized expression
     * @throws XPathException if an error is discovered during expression
     *                        rewriting
     */

        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            Expression e2 = base.optimize(visitor, contextInfo);
            // If the base optimization rewrote this expression, the result is returned unchanged
            // and the let scan below is skipped.
            if (e2 != this)
            {
                return e2;
            }

            // Find any variables in the action part that depend on the loop variable;
            // indicate that any such variables need to be evaluated eagerly because they
            // will be executed in another thread
            Expression p = getParentExpression();
            while (p != null)
            {
                // Each enclosing let whose variable the action uses is evaluated eagerly, because
                // a lazy value would be forced on a worker thread.
                if (p is LetExpression && ExpressionTool.dependsOnVariable(getAction(), new Binding[] { (LetExpression) p }))
                {
                    ((LetExpression) p).setNeedsEagerEvaluation(true);
                }

                p = p.getParentExpression();
            }

            return this;
        }

        /**
         * Copy an expression. This makes a deep copy.
         *
         * @param rebindings
         * @return the copy of the original expression
         */

        public override Expression copy(RebindingMap rebindings)
        {
            var fe = new MultithreadedForEach(getSelect().copy(rebindings), getAction().copy(rebindings), containsTailCall, getThreads());
            fe.setInstruction(isInstruction());
            return fe;
        }

        /**
         * Get the final implementation method.
         *
         * @return {@link #PROCESS_METHOD}
         */

        public override int getImplementationMethod()
        {
            return PROCESS_METHOD;
        }

        /**
     * Process the instruction, without returning any tail calls
     *
     * @param output  the destination for the result
     *
     * @param context the dynamic evaluation context
     * @return a TailCall to be executed by the caller, always null for this instruction.
     * @throws XPathException if a dynamic error occurs
     */

        public override TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            // A new context keeps the focus iterator from overwriting the caller's register state.
            var c2 = context.newContext(); // We need a new register array because of the retained iterator
            var iter = c2.getController().getFocusTrackerFactory(true)(getSelect().iterate(context));
            c2.setCurrentIterator(iter);

            int threads = evaluateThreads(context);
            // With one thread or fewer the base loop runs in order on this thread, evaluating the
            // select again from the original context.
            if (threads <= 1)
            {
                return base.processLeavingTail(output, context);
            }

            var results = new MultithreadedContextMappingIterator(getAction(), c2, threads);
            // The results are appended to the output by this thread only.
            SequenceTool.supply(results, it => output.append(it));
            results.close();
            return null;
        }

        private int evaluateThreads(XPathContext context)
        {
            if (threadsOp == null)
            {
                // When no threads value is given, evaluation is single-threaded.
                return 1;
            }

            string s = getThreads().evaluateAsString(context).ToString();
            int th = 0;
            try
            {
                // Zero or negative values are returned unchanged; callers treat anything at or
                // below 1 as sequential.
                th = Utils.ParseInt(s.ToString());
            }
            catch (NumberFormatException e)
            {
                XPathException err = new XPathException("Value of 'threads' is not an integer (" + s + ")");
                err.setLocation(getLocation());
                err.setXPathContext(context);
                throw err;
            }

            return th;
        }

        /**
         * Return an iterator over the results of evaluating the action for each selected item
         *
         * @param context the dynamic evaluation context
         * @return an iterator over the results
         */

        public override SequenceIterator iterate(XPathContext context)
        {
            int threads = evaluateThreads(context);

            XPathContextMinor c2 = context.newMinorContext();
            var iter = getSelect().iterate(context);
            c2.trackFocus(iter);

            // Unlike processLeavingTail, this always builds the multithreaded iterator, even for
            // one thread.
            return new MultithreadedContextMappingIterator(getAction(), c2, threads);
        }

        public override string getExpressionName()
        {
            return "multithreadedForEach";
        }

        protected internal override void explainThreads(ExpressionPresenter @out)
        {
            @out.setChildRole("threads");
            getThreads().export(@out);
        }
    }
}
