/*
 * Compiles a query string once, using a new static query context, and returns a two-argument
 * function item. Each call of that function runs the compiled query with the supplied context item
 * and parameter map, and returns the results as a lazy sequence.
 */
using System.Collections.Generic;
using Saxon.Eej.expr;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
	public class XQueryFn : SystemFunction
	{
		public override Sequence call(
				XPathContext context,
				Sequence[] arguments)
		{
			string query = arguments[0].head().getStringValue();
			StaticQueryContext staticQueryContext = context.getConfiguration().newStaticQueryContext();
			XQueryExpression exp = staticQueryContext.compileQuery(query);
			Callable lambda = new CallableDelegate((cxt, args) =>
			{
				DynamicQueryContext dynamicQueryContext = new DynamicQueryContext(cxt.getConfiguration());
				Item contextItem = args[0].head();
				// If the first argument is empty, the query runs with no context item.
				if (contextItem != null)
				{
					dynamicQueryContext.setContextItem(contextItem);
				}
				// Each map key is cast to a QName value and names an external parameter, which is
				// bound to that key's value.
				foreach (KeyValuePair pair in ((MapItem)args[1].head()).keyValuePairs())
				{
					QNameValue key = (QNameValue)pair.key;
					GroundedValue qval = pair.value;
					dynamicQueryContext.setParameter(key.getStructuredQName(), qval);

				}
				return new LazySequence(exp.iterator(dynamicQueryContext));
			});
			// The arity of 2 matches the two argument types declared in functionType.
			return new CallableFunction(2, lambda, functionType);
		}

		private static MapType paramMap =
				new MapType(BuiltInAtomicType.QNAME, SequenceType.ANY_SEQUENCE);

		public static FunctionItemType functionType =
				new SpecificFunctionType(
						new SequenceType[] {
						SequenceType.OPTIONAL_ITEM,
						new SequenceType(paramMap, StaticProperty.EXACTLY_ONE)
						},
						SequenceType.ANY_SEQUENCE);
	}
}
