using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn;

/// <summary>
/// Identity function at run time; its only effect is at optimization, where it stops the optimizer
/// indexing the filter or path expression that yields the argument.
/// </summary>
public class Unindexed : SystemFunction {

    public override Expression makeOptimizedFunctionCall(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo, params Expression[] arguments) {
        Expression arg = arguments[0];
        // Only these checker and sorter wrappers are stripped, so any other unary expression stops
        // the search unmarked.
        while (arg is UnaryExpression) {
            if (arg is ItemChecker || arg is CardinalityChecker || arg is DocumentSorter || arg is HomogeneityChecker) {
                arg = ((UnaryExpression)arg).getBaseExpression();
            } else {
                break;
            }
        }
        // For the supported case where the argument is the result of an XPath filter expression, find this
        // whole expression and mark it as unindexable
        if (arg is FilterExpression) {
            ((FilterExpression)arg).disableIndexing();
        } else if (arg is SlashExpression) {
            ((SlashExpression)arg).disableIndexing();
        }
        
        // The original argument, wrappers included, is returned, so type and cardinality checks
        // still run.
        return arguments[0];
    }

    public override Sequence call(XPathContext context, Sequence[] arguments) =>
        arguments[0];

}
