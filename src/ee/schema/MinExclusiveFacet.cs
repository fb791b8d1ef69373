using Saxon.Hej.expr.sort;
using Saxon.Ejava.lang;
using Saxon.Hej.type;
using Saxon.Hej.value;
using System.Numerics;

namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// Schema component corresponding to a <minExclusive> element within a <simpleType> element in
    /// a schema document
    /// </summary>

    public class MinExclusiveFacet : ValueRangeFacet
    {
        public override string getName()
        {
            return "minExclusive";
        }

        protected internal override bool testComparisonOK(int comparisonResult)
        {
            // A positive result means the value sorts after the facet value; 6 passes for
            // minExclusive 5, but 5 does not.
            return comparisonResult > 0;
        }

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
        {
            base.checkFacetRestriction(type, @base, compiler);
            if (isNewlyIntroduced(@base))
            {
                Facet minInclusive = type.getFacet(typeof(MinInclusiveFacet));
                if (minInclusive != null && minInclusive.isNewlyIntroduced(@base))
                {
                    {
                        throw new SchemaException("Cannot specify both minExclusive and minInclusive facets on the same type");
                    }
                }
            }

            // The essence of this part of the check is described as follows in XSD 1.0:
            // ("The value of minInclusive/maxInclusive must be a valid instance of the {base type definition}":
            // it's just our way of implementing that rule.
            if (@base is UserSimpleType)
            {
                ValueRangeFacet baseMaxInclusive = (ValueRangeFacet)((UserSimpleType)@base).getFacet(typeof(MaxInclusiveFacet));
                if (baseMaxInclusive != null &&
                        SimpleTypeComparison.getInstance().compareItems(requiredValue, baseMaxInclusive.requiredValue) >= 0)
                {
                    {
                        throw new SchemaException("The value of the minExclusive facet is greater than or equal to " +
                                                        "the maxInclusive facet of the base type");
                    }
                }
            }
            else
            {
                // New-style rule in Errata E2-37
                BuiltInAtomicType builtInBase = (BuiltInAtomicType)@base;

                bool rangeOK = true;
                if (requiredValue is Int64Value)
                {
                    rangeOK = IntegerValue.checkRange(((Int64Value)requiredValue).longValue() + 1, builtInBase);
                }
                else if (requiredValue is BigIntegerValue)
                {
                    // BigInteger arithmetic is used here, so adding one cannot overflow the way a
                    // long could.
                    rangeOK = IntegerValue.checkBigRange(BigInteger.Add(((BigIntegerValue)requiredValue).asBigInteger(), BigInteger.One), builtInBase);
                }
                if (!rangeOK)
                {
                    throw new SchemaException("The value of the minExclusive facet is greater than or equal to " +
                                    "the maxInclusive of the built-in base type");
                }
            }
        }
    }

}
