/*
 * Implements saxon:stream as a compile-time marker: during optimization its argument is rewritten
 * into a streamed form, and the function itself is never evaluated at run time. Calls are built as
 * a StreamFnCall, which switches the visitor into streaming mode before the normal optimization
 * runs. makeOptimizedFunctionCall then asks the configuration's optimizer for the streamed
 * expression.
 */
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.extfn
{
    public class StreamFn : SystemFunction
    {
        public override Expression makeFunctionCall(params Expression[] arguments)
        {
            return new StreamFnCall(this, this, arguments);
        }

        private class StreamFnCall : SystemFunctionCall
        {
            private readonly StreamFn outerInstance;

            public StreamFnCall(StreamFn outerInstance, StreamFn target, Expression[] arguments)
                : base(target, arguments)
            {
                this.outerInstance = outerInstance;
            }

            /// <summary>
            /// Streaming mode is set on the visitor before base.optimize so that the arguments are
            /// optimized with streaming in mind.
            /// </summary>
            public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextItemType)
            {
                visitor.setOptimizeForStreaming(true);
                return base.optimize(visitor, contextItemType);
            }
        }

        public override Expression makeOptimizedFunctionCall(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo, params Expression[] arguments)
        {
            // A null result means the argument does not have a form that can be streamed.
            Expression stream = visitor.getConfiguration().obtainOptimizer().optimizeSaxonStreamFunction(visitor, contextInfo, arguments[0]);
            if (stream == null)
            {
                if (visitor.getConfiguration().getBooleanProperty(Feature<bool>.STREAMING_FALLBACK))
                {
                    // fallback: treat it as a call on doc()
                    return arguments[0];
                }
                else
                {
                    // Without the fallback feature this is a static error with code XTSE3430.
                    throw new XPathException("The argument to saxon:stream() has the wrong form for streaming to be possible", "XTSE3430");
                }
            }
            else if (stream.isCallOn(typeof(StreamFn)))
            {
                // If the optimizer hands back another saxon:stream call, only its argument is
                // kept, so the wrapper does not stay in the expression tree.
                return ((SystemFunctionCall)stream).getArg(0);
            }
            else
            {
                return stream;
            }
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // this instruction cannot be called dynamically
            throw new XPathException("The function saxon:stream() cannot be called dynamically");
        }


    }

}
