/*
 * Implements the saxon:order facet, which requires the items of a list value to be sorted
 * ascending or descending. setValue fixes the direction from its lexical form, and
 * checkFacetRestriction checks it against the base type when a restriction is compiled.
 * testListValue then enforces it on each list, while per-atom tests always pass. The facet's
 * properties are also exposed through a one-argument function item keyed by property name.
 */
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema
{
	public class OrderFacet : Facet
	{
		/// <summary>
		/// True means ascending; the default false makes getValue report descending until setValue
		/// is called.
		/// </summary>
		private bool ascending;

		public OrderFacet()
		{
		}

		public override string getName()
		{
			return "order";
		}

		public override UnicodeString getValue()
		{
			return BMPString.of(ascending ? "ascending" : "descending");
		}

		public void setValue(string value)
		{
			switch (value)
			{
				case "ascending":
					ascending = true;
					break;
				case "descending":
					ascending = false;
					break;
				default:
					throw new SchemaException("Value of saxon:order facet must be ascending or descending");
			}
		}

		public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
		{
			if (@base.isListType())
			{
				// Only a UserListType base can carry its own order facet; any other list base
				// yields null, and then either direction is accepted.
				OrderFacet facet = @base is UserListType ? (OrderFacet)((UserListType)@base).getFacet(typeof(OrderFacet)) : null;
				if (facet != null && facet.ascending != ascending)
				{
					throw new SchemaException("The saxon:order facet cannot be varied in a restricted type");
				}
			}
			else
			{
				throw new SchemaException("The saxon:order facet is allowed only on list types");
			}
		}

		public override bool testAtomicValue(AtomicValue value)
		{
			return true;
		}

		public override bool testListValue(AtomicSequence value)
		{
			// Adjacent items are compared pairwise, and equal neighbours pass in either direction,
			// so (1, 2, 2, 3) counts as ascending. An empty or one-item list is always accepted.
			AtomicValue prev = null;
			if (ascending)
			{
				foreach (AtomicValue item in value)
				{
					if (prev != null)
					{
						if (SimpleTypeComparison.getInstance().compareItems(prev, item) > 0)
						{
							return false;
						}
					}

					prev = item;
				}
			}
			else
			{
				foreach (AtomicValue item in value)
				{
					if (prev != null)
					{
						if (SimpleTypeComparison.getInstance().compareItems(prev, item) < 0)
						{
							return false;
						}
					}

					prev = item;
				}
			}

			return true;
		}

		public override Function getFacetAsFunctionItem()
		{
			OrderFacet facet = this;
			Callable callable = new CallableDelegate(
				(context, arguments) => handleCall(arguments[0].head().getStringValue()));

			CallableFunction fn = new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
			return fn;

			// An unrecognised property name returns an empty sequence rather than raising an
			// error.
			Sequence handleCall(string prop)
			{
				switch (prop)
				{
					case "class":
						return new StringValue(getName());
					case "implementation":
						return new ObjectValue<OrderFacet>(facet);
					case "value":
						return new StringValue(getValue());
					case "fixed":
						return BooleanValue.get(isFixed());
					default:
						return EmptySequence.getInstance();
				}
			}
		}

	}
}
