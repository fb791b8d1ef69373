using System.Collections.Generic;
using Saxon.Impl.Helpers;
using Saxon.Eej.ee.stream;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;

/// <summary>
/// The CommonSubexpressionPromoter looks for common subexpressions within an expression
/// </summary>

namespace Saxon.Eej.ee.optim
{
    public class CommonSubexpressionPromoter
    {

        private readonly OptimizerEE optimizer;

        public CommonSubexpressionPromoter(OptimizerEE opt)
        {
            optimizer = opt;
        }

        /// <summary>
        /// Look for common subexpressions, and promote them if found
        /// </summary>
        /// <param name="in">the input expression</param>
        /// <returns>the output expression, modified as necessary to promote common subexpressions to their own let expressions</returns>

        public Expression promoteCommonSubexpressions(Expression @in)
        {
            // Each candidate expression maps to every operand where it appears; the dictionary
            // groups repeats only if Expression equality treats equal subtrees as one key.
            var eligibles = new Dictionary<Expression, IList<Operand>>();
            gatherEligibles(@in, eligibles);
            // We now have a list of commmon expressions. Which one is the best win to extract? We currently
            // select the one with the highest product of count * cost
            double totalWin = 0;
            Expression maxCostExpr = null;
            foreach(var e in eligibles)
            {
                int count = e.Value.Count;
                if (count > 1)
                {
                    // Example: an expression of cost 6 that occurs 3 times gives a win of 18,
                    // which beats one of cost 8 that occurs twice (16).
                    double thisWin = count * e.Key.getCost();
                    if (thisWin > totalWin) {
                        totalWin = thisWin;
                        maxCostExpr = e.Key;
                    }
                }
            }

            // Only one expression is promoted per call, and only when its win is above 10; smaller
            // savings do not justify a new variable.
            if (totalWin > 10) {
                IList<Operand> locations = eligibles[maxCostExpr];
                optimizer.trace("Identified commmon subexpression", maxCostExpr);
                int card = 0;
                UType type = UType.VOID;
                foreach (var o in locations) {
                    Expression sub = o.getChildExpression();
                    // The variable's type combines the cardinality and item type of every
                    // occurrence, so each reference stays type-correct.
                    card = Cardinality.union(card, sub.getCardinality());
                    type = type.union(sub.getItemType().getUType());

                }
                SequenceType seqType = SequenceType.makeSequenceType(type.toItemType(), card);
                LetExpression let = new LetExpression();
                let.setSequence(maxCostExpr);
                let.setVariableQName(
                    new StructuredQName("vv", NamespaceConstant.SAXON_GENERATED_VARIABLE, "cc" + maxCostExpr.GetHashCode().ToString()));
                let.setRequiredType(seqType);
                // Lazy evaluation keeps the expression from being evaluated, or raising errors, on
                // paths where it would never be used.
                let.setNeedsLazyEvaluation(true);
                let.setEvaluator(
                    Cardinality.allowsMany(maxCostExpr.getCardinality()) ?
                        Evaluator.MemoClosureEvaluator.INSTANCE : Evaluator.SingletonClosure.INSTANCE);
                foreach (var o in locations) {
                    o.setChildExpression(new LocalVariableReference(let));
                }
                let.setAction(@in);
                // Operands were replaced in place, so cached properties in the subtree must be
                // worked out again.
                ExpressionTool.resetPropertiesWithinSubtree(@in);
                let.rebuildReferenceList(true);
                return let;
            } else {
                return @in;
            }
        }

        private static bool containsExact(IList<Expression> list, Expression exp) {
            foreach (Expression item in list) {
                if (item == exp) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walk the expression tree to find potential subexpressions that could be
        /// promoted as loop-invariants.
        /// </summary>
        /// <param name="in">The top-level expression we are looking at</param>
        /// <param name="eligibles">The list of candidates to be populated by this method: note
        /// that the list may already contain expressions found elsewhere</param>
        /// <exception cref="XPathException">if any dynamic error occurs</exception>
        private void gatherEligibles(Expression @in, IDictionary<Expression, IList<Operand>> eligibles)
        {
            // Cheap expressions are skipped along with their whole subtree.
            if (@in.getCost() < 2)
            {
                return;
            }

            if (@in is StreamInstr)
            {
                return;
            }

            // Expressions that cannot be lifted are skipped entirely, children included.
            if (!@in.isLiftable(false))
            {
                return;
            }

            // Here the node itself cannot share candidates, but each child is still optimized on
            // its own.
            if (!@in.allowExtractingCommonSubexpressions() ||
                @in is Hej.expr.LocalBinding ||
                isBlockWithLocalParams(@in))
            {
                processChildren(@in);
                return;
            }
            
            foreach (Operand o in @in.operands())
            {
                Expression child = o.getChildExpression();
                // Only operands evaluated with the parent's focus can share one value; others get
                // a separate pass with their own candidate set.
                if (o.hasSameFocus() && !o.getOperandRole().isConstrainedClass())
                {
                    if (eligibles.ContainsKey(child))
                    {
                        MapUtils.Get(eligibles, child).Add(o);
                    }
                    else
                    {
                        // Capacity 2 fits the common case of one repeat.
                        IList<Operand> locations = new List<Operand>(2);
                        locations.Add(o);
                        eligibles[child] = (locations);
                    }
                    gatherEligibles(child, eligibles);
                }
                else
                {
                    o.setChildExpression(promoteCommonSubexpressions(child));
                }
            }
        }

        private static bool isBlockWithLocalParams(Expression @in)
        {
            if (@in is Block block) {
                Operand[] children = block.getOperanda();
                // Local parameters must stay first in their block, so no let may be placed around
                // them.
                return children.Length > 0 && children[0].getChildExpression() is LocalParam;
            } else {
                return false;
            }
        }

        private void processChildren(Expression @in) {
            foreach (Operand o in @in.operands())
            {
                Expression child = o.getChildExpression();
                o.setChildExpression(promoteCommonSubexpressions(child));
            }
        }
    }

}
