using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema
{
	/// <summary>
	/// Abstract superclass for facets that define a range of values: minInclusive, maxInclusive, minExclusive,
	/// and maxExclusive
	/// </summary>
	public abstract class ValueRangeFacet : Facet
	{
		/// <summary>
		/// Set once requiredValue holds a value in the base type's value space; testAtomicValue
		/// refuses to run until then, and convertToTargetType does nothing once it is set.
		/// </summary>
		internal bool isConverted = false;        // true if requiredValue has been converted to
		// the correct type for this facet

		internal AtomicValue requiredValue;     // The supplied value, expressed as an
		// atomic value in the value space of the
		// base type

		protected internal abstract bool testComparisonOK(int comparisonResult);

		public override UnicodeString getValue()
		{
			return requiredValue.getUnicodeStringValue();
		}

		public void setValue(string value)
		{
			// The lexical value is held as a string until checkFacetRestriction converts it, so
			// isConverted is left unchanged here.
			requiredValue = StringValue.makeStringValue(value);
		}

		public void setRequiredValue(AtomicValue value)
		{
			requiredValue = value;
			// The caller supplies an already typed value, so no later conversion is attempted on
			// it.
			isConverted = true;
		}

		public AtomicValue getRequiredValue()
		{
			return requiredValue;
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
			if (!@base.isAtomicType())
			{
				throw new SchemaException("The " + getName() + " facet is not available on the non-atomic type " + @base.getDescription());
			}
			int tn;
			if (@base is UserAtomicType)
			{
				tn = ((UserAtomicType)@base).getPrimitiveType();
			}
			else if (@base is BuiltInAtomicType)
			{
				tn = ((BuiltInAtomicType)@base).getPrimitiveType();
			}
			else if (@base is SimpleTypeDefinition)
			{
				// A base type that already failed validation or fixup has had its error reported,
				// so this facet is not checked against it.
				if (@base.getValidationStatus() == SchemaValidationStatus.INVALID || ((SimpleTypeDefinition)@base).getFixupStatus() == SchemaValidationStatus.INVALID)
				{
					// silently ignore this error
					return;
				}
				else
				{
					throw new IllegalStateException();
				}
			}
			else
			{
				throw new IllegalStateException("Unknown atomic type representation: " + @base.GetType().ToString());
			}

			// Only ordered primitive types accept range facets; for example a base type derived
			// from xs:string or xs:boolean is rejected here.
			if (tn != StandardNames.XS_DATE_TIME && tn != StandardNames.XS_DATE && tn != StandardNames.XS_TIME &&
				tn != StandardNames.XS_DURATION && tn != StandardNames.XS_G_YEAR_MONTH &&
				tn != StandardNames.XS_G_YEAR && tn != StandardNames.XS_G_MONTH_DAY &&
				tn != StandardNames.XS_G_MONTH && tn != StandardNames.XS_G_DAY &&
				tn != StandardNames.XS_DAY_TIME_DURATION && tn != StandardNames.XS_YEAR_MONTH_DURATION &&
				tn != StandardNames.XS_FLOAT && tn != StandardNames.XS_DOUBLE &&
				tn != StandardNames.XS_DECIMAL && tn != StandardNames.XS_INTEGER)
			{
				throw new SchemaException("The " + getName() + " facet is not allowed on the unordered type " + @base.getDescription());
			}

			EnterpriseConfiguration config = type.getConfiguration();

			// Make a local conversion of the defining value into the correct value domain for the base type. For
			// example, if the base type is "integer", a minInclusive="2.0" facet is converted to an integer.
			try
			{
				// Conversion targets the immediate base type first, so a value outside the base
				// type's own restrictions fails here before the built-in fallback is tried.
				convertToTargetType((AtomicType)type.getBaseType(), config);
			}
			catch (SchemaException err)
			{
				// If the conversion to the base type fails, try the built-in base type instead;
				// if that fails too, report the original error

				try
				{
					convertToTargetType((AtomicType)type.getBuiltInBaseType(), config);
				}
				catch (SchemaException)
				{
					// The first error is rethrown because it names the declared base type, which
					// is more useful to the schema author than the built-in one.
					throw err;
				}
				// do nothing: drop through
			}

			// If the base type is user-defined, check that a fixed facet of the same kind in the base type
			// is not varied, and that the value of this facet is within range of the base type. For
			// example, if the base type has maxInclusive=3, then minInclusive=2 is allowed on the subtype, but
			// minInclusive=4 is not. Otherwise, check that the value is within range for the built-in base type.

			if (@base is UserSimpleType)
			{
				UserSimpleType baseType = (UserSimpleType)@base;
				// The facet of the same kind in the base type is looked up by this object's
				// runtime class, so minInclusive is matched only with minInclusive.
				Facet localFacet = baseType.getFacet(GetType());
				if (localFacet != null && localFacet.isFixed() &&
					!SimpleTypeComparison.getInstance().equal(requiredValue, ((ValueRangeFacet)localFacet).requiredValue))
				{
					throw new SchemaException("The " + getName() + " facet is fixed in the base type and cannot be varied");
				}
				// The new bound must itself satisfy every facet of the base type; for example with
				// base maxInclusive=3, minInclusive=4 fails here.
				ValidationFailure vf = baseType.checkAgainstFacets(requiredValue, null,
					  baseType.getExtendedFacetList(), null);
				if (vf != null)
				{
					// For example, with base maxExclusive=10, a subtype maxExclusive=10 fails the
					// base check because 10 is not below 10, yet the range it defines is
					// identical, so equality is accepted.
					if (getName().EndsWith("Exclusive") && localFacet != null)
					{
						// An exclusive bound may equal the same exclusive bound of the base type
						((ValueRangeFacet)localFacet).convertToTargetType(@base, config);
						if (SimpleTypeComparison.getInstance().equal(requiredValue, ((ValueRangeFacet)localFacet).requiredValue))
						{
							vf = null;
						}
					}
					if (vf != null)
					{
						throw new SchemaException("In a type derived by restriction, the " + getName() + " facet is not a valid value of the base type");
					}
				}


			}
			else
			{
				// check that the required value is within range for the base built-in type
				BuiltInAtomicType baseType = (BuiltInAtomicType)@base;
				bool ok = true;
				// Only integer values are range-checked against the built-in type, so a bound like
				// 300 on xs:byte is rejected while decimal, float and date bounds pass unchecked.
				if (requiredValue is Int64Value)
				{
					ok = IntegerValue.checkRange(((Int64Value)requiredValue).longValue(), baseType);
				}
				else if (requiredValue is BigIntegerValue)
				{
					ok = Saxon.Hej.value.IntegerValue.checkBigRange(((BigIntegerValue)requiredValue).asBigInteger(), baseType);
				}
				if (!ok)
				{
					throw new SchemaException("The value of the " + getName() + " facet is out of range for the base type");
				}
			}


		}

		/// <summary>
		/// Convert the value of the facet to the given atomic type, unless it has already been converted.
		/// </summary>
		/// <param name="base">the atomic type to which the value is converted</param>
		/// <param name="config">the configuration supplying the conversion rules</param>
		/// <exception cref="Saxon.Hej.type.SchemaException">if the value is not valid for the type</exception>
		protected internal void convertToTargetType(SimpleType @base, Configuration config)
		{
			if (!isConverted)
			{
				// The facet value is always reconverted from its lexical form, so a value already
				// typed for another atomic type is parsed afresh under this type's conversion
				// rules.
				ConversionResult cr = ((AtomicType)@base).getStringConverter(config.getConversionRules()).convertString(requiredValue.getUnicodeStringValue());
				if (cr is ValidationFailure) {
					string us = Err.wrap(requiredValue.getUnicodeStringValue(), Err.VALUE);
					throw new SchemaException("The value " + us + " of the " + getName() + " facet is not valid for the type " +
						@base.getDescription() + ". " + ((ValidationFailure)cr).getMessage());
				}
				requiredValue = (AtomicValue)cr;
				isConverted = true;
			}
		}

		public override bool testAtomicValue(AtomicValue value)
		{
			if (!isConverted)
			{
				throw new AssertionError("Value used in facet has not been converted to required type");
			}
			// A missing operand counts as failing the facet rather than raising an error.
			if (value == null || requiredValue == null)
			{
				return false;
			}
			int c = SimpleTypeComparison.getInstance().compareItems(value, requiredValue);
			// Values with no defined order, such as a NaN or dates with and without timezone, fail
			// the facet instead of being treated as equal.
			return c != SequenceTool.INDETERMINATE_ORDERING && testComparisonOK(c);
		}

		// get the facet as an XDM function item
		public override Function getFacetAsFunctionItem()
		{
			ValueRangeFacet thisFacet = this;
			// The callback is keyed by property name; unknown names return the empty sequence
			// rather than an error.
			CallableDelegate f = new CallableDelegate((XPathContext context, Sequence[] arguments) =>
			{
				switch (arguments[0].head().getStringValue())
				{
					case "class":
						return StringValue.bmp(getName());
					case "implementation":
						return new ObjectValue<ValueRangeFacet>(thisFacet);
					case "value":
						return requiredValue;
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
