// Plain stand-in for the core engine's Optimizer class: only the members that src/ uses.
using System;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.type;
using Saxon.Hej.style;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.expr.parser
{
    /// <summary>
    /// Stand-in for the expression optimizer. It keeps the configuration and the optimizer options.
    /// The rewrite hooks that a subclass (the enterprise optimizer) overrides make no rewrite here:
    /// they return the expression they were given, or null where null means "no rewrite found".
    /// </summary>
    public class Optimizer
    {
        protected Configuration config;
        private OptimizerOptions optimizerOptions = OptimizerOptions.FULL_EE_OPTIMIZATION;

        public Optimizer(Configuration config)
        {
            this.config = config;
        }

        public Configuration getConfiguration()
        {
            return config;
        }

        public void setOptimizerOptions(OptimizerOptions options)
        {
            optimizerOptions = options;
        }

        public bool isOptionSet(int option)
        {
            return optimizerOptions.isSet(option);
        }

        /// <summary>Reports an optimizer rewrite; tracing of rewrites is not kept by this stand-in.</summary>
        public void trace(string message, Expression exp)
        {
        }

        public virtual Expression optimizeValueComparison(ValueComparison vc, ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            return vc;
        }

        public virtual Expression optimizeGeneralComparison(ExpressionVisitor visitor, GeneralComparison gc,
            bool backwardsCompatible, ContextItemStaticInfo contextItemType)
        {
            return gc;
        }

        public virtual Expression tryGeneralComparison(ExpressionVisitor visitor, ContextItemStaticInfo contextItemType, OrExpression orExpr)
        {
            return orExpr;
        }

        public virtual Expression optimizeSaxonStreamFunction(ExpressionVisitor visitor, ContextItemStaticInfo cisi, Expression select)
        {
            return null;
        }

        public virtual void makeCopyOperationsExplicit(Expression parent, Operand childOp)
        {
        }

        public virtual void checkStreamability(XSLTemplate sourceTemplate, TemplateRule compiledTemplate)
        {
        }

        public virtual void assessFunctionStreamability(XSLFunction sourceFunction, UserFunction compiledFunction)
        {
        }

        public virtual Expression optimizeForExpressionForStreaming(ForExpression expr)
        {
            return expr;
        }

        public virtual Expression optimizeQuantifiedExpressionForStreaming(QuantifiedExpression expr)
        {
            return expr;
        }

        public virtual Expression convertPathExpressionToKey(SlashExpression pathExp, ExpressionVisitor visitor)
        {
            return null;
        }

        public virtual Expression tryIndexedFilter(FilterExpression f, ExpressionVisitor visitor, bool indexFirstOperand, bool contextIsDoc)
        {
            return f;
        }

        public virtual FilterExpression reorderPredicates(FilterExpression f, ExpressionVisitor visitor, ContextItemStaticInfo cisi)
        {
            return f;
        }

        public virtual FilterExpression convertToFilterExpression(SlashExpression pathExp, TypeHierarchy th)
        {
            return null;
        }

        public virtual int isIndexableFilter(Expression filter)
        {
            return 0;
        }

        public virtual GroundedValue makeIndexedValue(SequenceIterator iter)
        {
            throw new NotSupportedException("Optimizer.makeIndexedValue: needs the full engine, which this stand-in does not contain");
        }

        public virtual void optimizeNodeSetPattern(NodeSetPattern pattern)
        {
        }

        public virtual void prepareForStreaming(Expression exp)
        {
        }

        public virtual Sequence evaluateStreamingArgument(Expression expr, XPathContext context)
        {
            return ExpressionTool.eagerEvaluate(expr, context);
        }

        public virtual Expression makeConditionalDocumentSorter(DocumentSorter sorter, SlashExpression path)
        {
            return sorter;
        }

        /// <summary>
        /// Unlike the Saxon optimizer, which can replace a call to a small non-recursive user
        /// function with the function body when function inlining is enabled, this stub always
        /// returns the call unchanged.
        /// </summary>
        public virtual Expression tryInlineFunctionCall(UserFunctionCall functionCall, ExpressionVisitor visitor, ContextItemStaticInfo contextItemType)
        {
            return functionCall;
        }

        public virtual Expression trySwitch(Choose choose, ExpressionVisitor visitor)
        {
            return choose;
        }

        public virtual Expression promoteExpressionsToGlobal(Expression expr, GlobalVariableManager globalVariableManager, ExpressionVisitor visitor)
        {
            return null;
        }

        public virtual Expression eliminateCommonSubexpressions(Expression @in)
        {
            return @in;
        }

        public virtual Expression generateMultithreadedInstruction(Expression instruction)
        {
            return instruction;
        }

        public virtual Expression optimizeNumberInstruction(NumberInstruction ni, ContextItemStaticInfo contextInfo)
        {
            return null;
        }
    }
}
