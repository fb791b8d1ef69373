using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Eej.ee.stream;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.optim
{
    /// <summary>
    /// This class contains methods to identify sub-expressions within an expression which
    /// do not depend on local variables, and which therefore can be extracted and evaluated
    /// once outside a loop, and to perform the actual extraction.
    /// </summary>
    public class GlobalExtractor
    {
        /// <summary>
        /// Marks per expression node, keyed by object identity: "this" means the node itself stays
        /// put but its children may be extracted, and "all" means nothing in the subtree may be
        /// extracted. A node with no entry is promoted as a whole.
        /// </summary>
        private readonly IdentityHashMap<Expression, string> ineligibles = new IdentityHashMap<Expression, string>();
        private readonly Expression root;
        private readonly GlobalVariableManager globalVariableManager;
        private readonly ExpressionVisitor visitor;
        private readonly bool tracing;

        public GlobalExtractor(Expression root, GlobalVariableManager globalVariableManager, ExpressionVisitor visitor)
        {
            this.root = root;
            this.globalVariableManager = globalVariableManager;
            this.visitor = visitor;
            tracing = visitor.getConfiguration().getBooleanProperty(Feature<bool>.TRACE_OPTIMIZER_DECISIONS);
        }

        /// <summary>
        /// Subtrees whose highest estimated cost is below this value are left in place, because
        /// evaluating them again costs less than a global variable would.
        /// </summary>
        public const int COST_THRESHOLD = 3;

        public Expression extractGlobals() {
            // Marking must be complete before processTree runs, because processTree treats every
            // unmarked node as promotable.
            markIneligibleExpressions(root, visitor.isOptimizeForStreaming());
            return processTree(root);
        }

        /// <summary>
        /// Mark expressions that we don't recognize as not eligible. This applies either to
        /// an expression which is lifted from a template or function, or to an expression
        /// extracted from a main module.
        /// </summary>
        /// <param name="expr">the expression to be marked</param>
        /// <param name="forStreaming">true if the expression is being optimized for streaming</param>
        private double markIneligibleExpressions(Expression expr, bool forStreaming) {
            // A lazily evaluated let that an earlier phase already lifted returns a cost of 100,
            // so that its ancestors still count as expensive while its own subtree stays
            // untouched.
            if (expr is LetExpression && ((LetExpression) expr).isNeedsLazyEvaluation()) {
                // this happens for expressions that were lifted to the global level by an earlier phase of optimization.
                // The global extraction phase must not also extract them
                markSubtreeIneligible(expr);
                markAncestorsIneligible(expr);
                return 100;
            }

            if (expr is Eej.xsltextn.instruct.DoInstr) {
                markSubtreeIneligible(expr);
            } else if (!expr.isLiftable(forStreaming) || expr is Eej.ee.stream.StreamInstr) {
                markAncestorsIneligible(expr);
            } else if ((expr.getDependencies() & ~StaticProperty.DEPENDS_ON_RUNTIME_ENVIRONMENT) != 0) {
                // if the expression has any other dependencies, we're not interested
                // in extracting it as a global variable, but we may want to extract some subexpressions within it
                MapUtils.Put(ineligibles, expr, "this");
            } else if (expr is TryCatch) {
                // if we are "within try", we don't want to extract anything from the try/catch so that the
                // "catch" still applies
                markSubtreeIneligible(expr);
                // The try/catch subtree is left whole, so that errors raised inside it are still
                // caught by the catch clause.
                return 100;
            }

            // The value returned is the highest cost anywhere in the subtree, not the sum. For
            // example, a node of cost 1 with children of cost 2 and 5 returns 5 and stays
            // eligible.
            double max = expr.getCost();
            foreach (Operand o in expr.operands()) {
                double cost = markIneligibleExpressions(o.getChildExpression(), forStreaming);
                max = cost > max ? cost : max;
            }

            // if no child is interesting, then there's no value in offering this expression as an extracted
            // global variable, because none of its ancestors will be offered (and if some are offered,
            // this one will be a subexpression of one of them)
            if (max < COST_THRESHOLD) {
                markSubtreeIneligible(expr);
            }

            return max;
        }

        private void markAncestorsIneligible(Expression expr)
        {
            for (Expression ancestor = expr; ancestor != null; ancestor = ancestor.getParentExpression()) {
                string property = MapUtils.Get(ineligibles, ancestor);
                // Existing marks are not overwritten, so an "all" already set on an ancestor is
                // kept.
                if (property == null) {
                    MapUtils.Put(ineligibles, ancestor, "this");
                }
            }
        }

        /// <summary>
        /// Mark a whole subtree as ineligible.
        /// </summary>
        /// <param name="expr">the ineligible expression</param>
        private void markSubtreeIneligible(Expression expr) {
            MapUtils.Put(ineligibles, expr, "all");
        }

        /// <summary>
        /// Extract expressions that don't depend on local variables into global variables,
        /// throughout an expression tree.
        /// </summary>
        /// <param name="expr">the expression to be analyzed. This must already have been
        /// analyzed to mark expressions that are not eligible for extraction.
        /// </param>
        private Expression processTree(Expression expr) {
            string property = MapUtils.Get(ineligibles, expr);
            if (property == null) {
                return promoteToGlobal(expr);
            } else if (property.Equals("all")) {
                return expr;
            } else if (property.Equals("this")) {
                foreach (Operand o in expr.operands()) {
                    o.setChildExpression(processTree(o.getChildExpression()));
                }

                return expr;
            } else {
                // Only "this" and "all" are ever stored, so any other value means the marking pass
                // was broken.
                throw new IllegalStateException();
            }
        }


        /// <summary>
        /// Promote an expression to a global variable, and construct a GlobalVariableReference
        /// to invoke it
        /// </summary>
        /// <param name="expr">the expression to be extracted</param>
        /// <returns>a reference to the new global variable</returns>
        private Expression promoteToGlobal(Expression expr)
        {
            // Expressions already extracted are shared, so that equivalent subexpressions use a
            // single global variable.
            GlobalVariable gv = globalVariableManager.getEquivalentVariable(expr);
            if (gv != null) {
                // if the (sub-)expression has already been extracted, use the existing variable
                GlobalVariableReference gvr0 = new GlobalVariableReference(gv);
                SequenceType type = SequenceType.makeSequenceType(expr.getItemType(), expr.getCardinality());
                gvr0.setStaticType(type, null, expr.getSpecialProperties() | StaticProperty.NO_NODES_NEWLY_CREATED);
                gvr0.setRetainedStaticContext(visitor.getStaticContext().makeRetainedStaticContext());
                return gvr0;
            }

            RetainedStaticContext env = expr.getRetainedStaticContext();
            GlobalVariable var = new GlobalVariable();
            var.setPackageData(env.getPackageData());
            var.setSystemId(expr.getLocation().getSystemId());
            var.setLineNumber(expr.getLocation().getLineNumber());
            var.setColumnNumber(expr.getLocation().getColumnNumber());
            var.setRequiredType(SequenceType.makeSequenceType(expr.getItemType(), expr.getCardinality()));
            var.setBody(expr);

            expr.setRetainedStaticContext(env);

            StructuredQName qName =
                new StructuredQName("vv",
                    NamespaceConstant.SAXON_GENERATED_VARIABLE,
                    "gg" + var.GetHashCode());
            var.setVariableQName(qName);

            globalVariableManager.addGlobalVariable(var);

            GlobalVariableReference reference = new GlobalVariableReference(var);
            // A global variable is evaluated once, so a reference to it is grounded and motionless
            // for streaming analysis.
            Streamability.setPostureAndSweep(reference, PostureAndSweep.GROUNDED_AND_MOTIONLESS);
            reference.setRetainedStaticContext(visitor.getStaticContext().makeRetainedStaticContext());
            var.registerReference(reference);
            var.typeCheck(visitor);

            // Now do slot allocation for the new global variable
            SlotManager stackFrameMap = visitor.getConfiguration().makeSlotManager();
            // The extracted body may contain its own local variables, for example from let or for
            // clauses. These need a stack frame of their own, because the template or function
            // they came from no longer provides one.
            if (ExpressionTool.allocateSlots(expr, 0, stackFrameMap) > 0) {
                var.setContainsLocals(stackFrameMap);
            }
            var.init(expr, qName);

            if (tracing) {
                Logger logger = visitor.getConfiguration().getLogger();
                logger.info("OPT : At line " + expr.getLocation().getLineNumber() + " of " + expr.getLocation().getSystemId());
                logger.info("OPT : Extracted global variable " + qName.getDisplayName() + " := " + expr.ToString());
            }
            return reference;
        }

    }
}
