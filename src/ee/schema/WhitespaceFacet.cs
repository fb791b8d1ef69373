using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema
{
	/// <summary>
	/// Specifies handling of whitespace: preserve, replace or collapse.
	/// </summary>
	public class WhitespaceFacet : Facet
	{
		internal int action;

		public WhitespaceFacet()
		{

		}

		/// <summary>
		/// Whitespace handling changes the value before validation but never rejects it, so this
		/// facet does not count as a constraint.
		/// </summary>
		public override bool isConstraining()
		{
			return false;
		}

		public override string getName()
		{
			return "whiteSpace";
		}

		public void setValue(string value)
		{
			if (value.Equals("preserve"))
			{
				action = Facet.PRESERVE;
			}
			else if (value.Equals("replace"))
			{
				action = Facet.REPLACE;
			}
			else if (value.Equals("collapse"))
			{
				action = Facet.COLLAPSE;
			}
			else {
				// Matching is exact and case-sensitive; "Collapse" or a padded value is rejected.
				throw new SchemaException("Invalid whiteSpace facet value: " + value);
			}
		}

		public override UnicodeString getValue()
		{
			switch (action)
			{
				
				case Facet.PRESERVE:
					return BMPString.of("preserve");
				case Facet.REPLACE:
					return BMPString.of("replace");
				case Facet.COLLAPSE:
					return BMPString.of("collapse");
				default:
					// Reached only if setValue was never called, since action then keeps its
					// default.
					return null;
			}
		}



		public override int getWhitespaceAction()
		{
			return action;
		}


		/// <summary>
		/// Check the value of this facet against a base type, which must also be supplied. This method
		/// has to perform two checks: first, that a value of the base type is a valid instance of this
		/// facet, and second, that a value of this type is a valid value of the base type.
		/// </summary>
		/// <param name="type">the type being defined by restriction</param>
		/// <param name="base">the base type of the specified type</param>
		/// <param name="compiler">the schema compiler</param>
		/// <exception cref="Saxon.Hej.type.SchemaException">if the facet is not allowed on the specified base type, or if there are any other problems</exception>
		public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
		{
			if (@base.isListType())
			{
				if (action != Facet.COLLAPSE)
				{
					// List items are separated by whitespace, so only collapse is permitted on a
					// list.
					throw new SchemaException("The whiteSpace facet on a list type must be {collapse}");
				}
			}
			else if (@base.isUnionType())
			{
				throw new SchemaException("The whiteSpace facet is not applicable to a union type");
			}
			else {
				if (!(@base is AnySimpleType))
				{
					int tn = ((AtomicType)@base).getPrimitiveType();
					// xs:string itself is exempt, since it is the type that sets preserve as the
					// baseline.
					if (type.getFingerprint() != StandardNames.XS_STRING)
					{
						// if the primitive type is xs:string, the whitespace normalization
						// must not be weaker than that of the base type
						if (tn == StandardNames.XS_STRING)
						{
							// The comparison relies on the action constants being ordered preserve
							// < replace < collapse, so a smaller value is weaker normalization.
							if (action < @base.getWhitespaceAction())
							{
								throw new SchemaException("The whiteSpace normalization must not be weaker than that of the base type");
							}
						}
						else  // if the base type is some other atomic type, then the whitespace normalization must always be collapse
						{
							if (action != Facet.COLLAPSE)
							{
								throw new SchemaException("The whiteSpace facet must be {collapse} unless the type is derived from string");
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// This method checks that a given value (typically the value of an enumeration facet) is permitted by
		/// this facet; the whiteSpace facet permits every value.
		/// </summary>
		public override bool testAtomicValue(AtomicValue value)
		{
			// Whitespace normalization rewrites values but never rejects them, so every value
			// passes.
			return true;
		}

		/// <summary>
		/// Get a function item representing this constraint (used in implementing the
		/// SchemaType API)
		/// </summary>
		public override Function getFacetAsFunctionItem()
		{
			WhitespaceFacet facet = this;
			CallableDelegate f = new CallableDelegate((XPathContext context, Sequence[] arguments) => {
				switch (arguments[0].head().getStringValue())
				{
					case "class":
						return new StringValue(getName());
					case "implementation":
						return new ObjectValue<WhitespaceFacet>(facet);
					case "value":
						switch (action)
						{
							case Facet.COLLAPSE:
								return StringValue.bmp("collapse");
							case Facet.REPLACE:
								return StringValue.bmp("replace");
							default:
								// An unset action reports as preserve here, whereas getValue
								// returns null for the same state.
								return StringValue.bmp("preserve");
						}
					case "fixed":
						return BooleanValue.@get(isFixed());
					default:
						return EmptySequence.getInstance();
				}
			});
			return new CallableFunction(1, f, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
		}
	}
}
