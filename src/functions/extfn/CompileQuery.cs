/*
 * Compiles an XQuery string supplied at run time and returns the compiled expression wrapped as an
 * ObjectValue item, so it can be passed to other functions.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
	/// <summary>
	/// Implementation of the compile-query() extension function.
	/// </summary>

	public class CompileQuery : SystemFunction
    {
        public override ObjectValue<XQueryExpression> call(XPathContext context, Sequence[] arguments)
        {
            string query = arguments[0].head().getStringValue();
            // Each call builds a new static query context from the configuration before compiling.
            var expr = context.getConfiguration().newStaticQueryContext().compileQuery(query);
            return new ObjectValue<XQueryExpression>(expr);
        }
    }
}
