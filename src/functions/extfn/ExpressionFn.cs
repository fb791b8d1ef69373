/*
 * Compiles the XPath expression string in the first argument and returns the prepared expression
 * wrapped as an object item, reporting errors under the name saxon:expression.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    public class ExpressionFn : Evaluate
    {

        public override ObjectValue<PreparedExpression> call(XPathContext context, Sequence[] arguments)
        {
            XPathContextMajor c2 = context.newCleanContext();
            string expression = arguments[0].head().getStringValue();
            NodeInfo contextNode = null;
            if (arguments.Length > 1)
            {
                // Only the first item of the optional second argument is used, and it must be a
                // node.
                contextNode = (NodeInfo)arguments[1].head();
            }
            return new ObjectValue<PreparedExpression>(prepareExpression(expression, contextNode, getStaticBaseUriString(), "saxon:expression", c2));
        }
    }

}
