using System;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// This class supports the saxon:evaluate() function, a dynamic-evaluate function that allows an XPath
    /// expression to be supplied as a string at run-time
    /// </summary>

    public class Evaluate : SystemFunction
    {
        /// <summary>
        /// Create an independent XPath static evaluation context
        /// </summary>
        /// <param name="context">The XPath dynamic evaluation context</param>
        /// <param name="namespaceOrigin">a NodeInfo whose in-scope-namespace context should be used. This
        /// has priority over the namespace context of the function call.</param>       
        /// <returns>the newly constructed IndependentContext</returns>     
        /// <param name="baseUri">the base URI to be used in the static context.</param>

        protected internal IndependentContext makeStaticContext(Hej.expr.XPathContext context, NodeInfo namespaceOrigin, String baseUri)
        {
            RetainedStaticContext rsc = getRetainedStaticContext();
            var env = new Hej.sxpath.IndependentContext(context.getConfiguration());
            env.setBaseURI(baseUri);
        
            env.setExecutable(context.getController().getExecutable());
            env.setXPathLanguageLevel(31);
        
            // A namespace-origin node, when given, replaces the function call's namespaces and
            // default element namespace entirely.
            if (namespaceOrigin != null)
            {
                env.setNamespaces(namespaceOrigin);
            }
            else
            {
                env.setNamespaceResolver(rsc);
                env.setDefaultElementNamespace(rsc.getDefaultElementNamespace());
            }
            PackageData pd = getRetainedStaticContext().getPackageData();
            // A stylesheet package supplies its own function library. Otherwise the library of the
            // running executable is used.
            if (pd is Hej.style.StylesheetPackage)
            {
                env.setFunctionLibrary(((Hej.style.StylesheetPackage)pd).getFunctionLibrary());
            }
            else
            {
                env.setFunctionLibrary(context.getController().getExecutable().getFunctionLibrary());
            }
            env.setDecimalFormatManager(getRetainedStaticContext().getDecimalFormatManager());
            return env;
        }
        
        /// <summary>
        /// The components of a prepared XPath expression
        /// </summary>
	      public class PreparedExpression : ContextOriginator
        {
            /// <summary>
            /// the static context for evaluating the expression.
            /// </summary>
            public IndependentContext expStaticContext;
            /// <summary>
            /// the compiled expression
            /// </summary>
            public Expression expression;
            public XPathVariable[] variables;
            public SlotManager stackFrameMap;
        }

        /// <summary>
        /// Prepare a supplied XPath expression for evaluation
        /// </summary>
        /// <param name="exprText">The XPath expression to be evaluated</param>
        /// <param name="namespaceOrigin">if non-null, this node's in-scope namespaces are used to provide
        /// the namespace context to be used during prepare of the expression</param>
        /// <param name="baseUri">the base URI to be used for prepare of the expression</param>
        /// <param name="functionName">used to generate error messages</param>
        /// <param name="context">the dynamic context of the calling instruction</param>
        /// <returns>the expression in compiled form, ready for execution</returns>

        protected internal PreparedExpression prepareExpression(String exprText, NodeInfo namespaceOrigin,
                                                                      String baseUri, String functionName,
                                                                      Hej.expr.XPathContext context)
        {
            Hej.Configuration config = context.getConfiguration();
        
            // The expression will use a new static context
            IndependentContext env = makeStaticContext(context, namespaceOrigin, baseUri);
            Hej.expr.instruct.Executable exec = context.getController().getExecutable();

            env.setExecutable(exec);

            // This replaces the level set inside makeStaticContext, so prepared expressions are
            // compiled at level 30.
            env.setXPathLanguageLevel(30);
        
            // Names other than $p1 to $p9 are accepted at compile time rather than raised as
            // static errors.
            env.setAllowUndeclaredVariables(true);
        
            PreparedExpression pexp = new PreparedExpression();
            pexp.expStaticContext = env;
            pexp.variables = new XPathVariable[10];
            // declare 9 variables to receive position parameters
            for (int i = 1; i < 10; i++)
            {
                // Each variable is declared in no namespace. Its slot in the frame is fixed here,
                // at preparation time.
                pexp.variables[i - 1] = env.declareVariable("", "p" + (i).ToString());
            }
            Expression exp;
            try
            {
                exp = ExpressionTool.make(exprText, env, 0, 0, null);
            }
            catch (XPathException e)
            {
                // The compile error is rewrapped to name the calling function. The original error
                // code and the caller's dynamic context are kept, so handlers that test the code
                // still match.
                XPathException err = new XPathException("Static error in XPath expression supplied to " +
                                                        functionName + ": " + e.Message.Trim());
                err.setErrorCodeQName(e.getErrorCodeQName());
                err.setXPathContext(context);
                throw err;
            }
            ItemType annotation = AnyItemType.getInstance();

            // Type-check the expression
            ExpressionVisitor visitor = ExpressionVisitor.make(env);
            // Calls to current() must be resolved before type checking, while the tree is still in
            // its parsed form.
            exp = ExpressionTool.resolveCallsToCurrentFunction(exp);
            exp = exp.typeCheck(visitor,
                                config.makeContextItemStaticInfo(annotation, true));
        
            pexp.stackFrameMap = env.getStackFrameMap();

            // Allocate slots to any variables
            ExpressionTool.allocateSlots(exp, pexp.stackFrameMap.getNumberOfVariables(), pexp.stackFrameMap);

            pexp.expression = exp;
            return pexp;
        }

        public override Sequence call(Hej.expr.XPathContext context, Sequence[] arguments)
        {

                // A clean context keeps the compiled expression from seeing the caller's local
                // variables or stack frame. Only the focus is carried over, further down.
                XPathContextMajor c2 = context.newCleanContext();
                String expr = arguments[0].head().getStringValue();

                PreparedExpression exp = prepareExpression(expr, null, getStaticBaseUriString(), "saxon:evaluate", c2);

                XPathContextMajor target = c2;

                target.setOrigin(exp);
                // The frame must be opened with the map returned by prepareExpression before any
                // local variable is set. The slots allocated at compile time index into this
                // frame.
                target.openStackFrame(exp.stackFrameMap);

                for (int i = 1; i < arguments.Length; i++)
                {
                    // Argument i binds to $p{i}, so the second argument becomes $p1. The slot
                    // comes from the variable declared in prepareExpression, not from the argument
                    // position.
                    int slot = exp.variables[i - 1].getLocalSlotNumber();
                    // The value is materialized so that the expression can read the variable more
                    // than once without consuming a one-pass iterator.
                    target.setLocalVariable(slot, arguments[i].materialize());
                }

                // The caller's focus is passed on, so the context item and position inside the
                // expression are those at the point of the call.
                target.setCurrentIterator(context.getCurrentIterator());

                    // The result is lazy. The expression runs only as the caller reads the
                    // sequence, using the target context built above.
                    return SequenceTool.toLazySequence(exp.expression.iterate(target));
            
        }
    }
}
