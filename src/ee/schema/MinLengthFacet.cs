using Saxon.Hej.type;
using System;

namespace Saxon.Eej.ee.schema
{

	/// <summary>
	/// This class represents the XML Schema minLength facet, originally found in a restriction element of a 
	/// derived type.
	/// </summary>

	public class MinLengthFacet : LengthRangeFacet
	{

		public override String getName()
		{
			return "minLength";
		}
        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
		{

			Facet maxLength = type.getFacet(typeof(MaxLengthFacet));
			// Checked first against a maxLength on the same type: minLength=5 with maxLength=3 is
			// rejected before any base type is examined.
			if (maxLength != null && maxLength.toLong() < requiredLength)
			{
				throw new Saxon.Hej.type.SchemaException("The minLength facet exceeds the maxLength");
			}

			if (@base is UserSimpleType)
			{
                UserSimpleType userBase = (UserSimpleType)@base;
				// no length or maxLength allowed unless the base has a length or minLength facet equal to this one
				Facet testFacet1 = userBase.getFacet(typeof(LengthFacet));
				if (testFacet1 != null)
				{
					// A base length facet fixes the size exactly, so this minLength must equal it;
					// length=4 with minLength=3 fails here.
					if (requiredLength != testFacet1.toLong())
					{
						throw new Saxon.Hej.type.SchemaException("In a type derived by restriction, " +
								"the minLength facet conflicts with the length of the base type");
					}

					// if the base type has minLength=n (different from this one), length=n, then it's also OK
					Saxon.Hej.type.SchemaType tempType = @base;
					bool found = false;
					// Walks up the base chain looking for an ancestor that has this same minLength
					// and no length facet; the walk ends at the first type that is not a
					// UserSimpleType.
					while (tempType is UserSimpleType)
					{
						Facet tempMaxLength = ((UserSimpleType)tempType).getFacet(typeof(MinLengthFacet));
						if (tempMaxLength != null &&
								tempMaxLength.toLong() == requiredLength &&
								((UserSimpleType)tempType).getFacet(typeof(LengthFacet)) == null)
						{
							found = true;
							break;
						}
						tempType = tempType.getBaseType();
					}

					if (!found)
					{
						throw new Saxon.Hej.type.SchemaException("A type cannot have both a length and a minLength facet unless it is derived from a type " +
											"having the same minLength and no length facet");
					}
				}

				// minLength here can be greater than or equal to that of the base
				testFacet1 = userBase.getFacet(typeof(MinLengthFacet));
				if (testFacet1 != null)
				{
					// A restriction may only tighten minLength: base minLength=2 allows 2 or more
					// here, but not 1.
					if (requiredLength < testFacet1.toLong())
					{
						throw new Saxon.Hej.type.SchemaException("In a type derived by restriction, " +
								"the minLength facet is shorter than the minLength of the base type");
					}
				}

				// minLength here must be no greater than maxLength of base
                testFacet1 = userBase.getFacet(typeof(MaxLengthFacet));
				if (testFacet1 != null)
				{
                    if (requiredLength > testFacet1.toLong())
                    {
						throw new Saxon.Hej.type.SchemaException("In a type derived by restriction, " +
								"the minLength facet is longer than the maxLength of the base type");
					}
				}

			}
			else if (@base is Saxon.Hej.type.BuiltInListType && requiredLength == 0)
			{
				throw new Saxon.Hej.type.SchemaException("In a type derived by restriction from a built-in list " +
						"type, the minLength facet cannot be zero because the base type has minLength=1");
			}
		}

		/// <summary>
		/// The length is inclusive at the lower end: with requiredLength 3, lengths 3 and above
		/// pass.
		/// </summary>
		public override bool testLength(int actualLength)
		{
			return actualLength >= requiredLength;
		}

	}
}
