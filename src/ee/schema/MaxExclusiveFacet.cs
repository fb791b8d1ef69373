/*
 * Implements maxExclusive, whose bound itself is never allowed. checkFacetRestriction runs the
 * inherited checks, then forbids introducing maxExclusive together with a newly introduced
 * maxInclusive. It also requires the bound to be strictly above any minExclusive or minInclusive
 * on the type. Against a user base it must exceed the base's minInclusive. Against a built-in
 * base, one less than an integer bound must still lie in that type's range.
 */
using Saxon.Hej.expr.sort;
using Saxon.Ejava.lang;
using Saxon.Hej.type;
using Saxon.Hej.value;
using System.Numerics;

namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// Schema component corresponding to a <maxExclusive> element within a <simpleType> element in
    /// a schema document
    /// </summary>

    public class MaxExclusiveFacet : ValueRangeFacet
    {
        public override string getName()
        {
            return "maxExclusive";
        }

        protected internal override bool testComparisonOK(int comparisonResult)
        {
            // Only a strictly negative result passes, so equality with the bound fails, unlike
            // maxInclusive's test of zero or less.
            return comparisonResult < 0;
        }

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
        {
            base.checkFacetRestriction(type, @base, compiler);
            // Raised only when both facets are new at this derivation step, so inheriting one and
            // adding the other is not flagged here.
            if (isNewlyIntroduced(@base))
            {
                Facet maxExclusive = type.getFacet(typeof(MaxInclusiveFacet));
                if (maxExclusive != null && maxExclusive.isNewlyIntroduced(@base))
                {
                    {
                        throw new SchemaException("Cannot specify both maxExclusive and maxInclusive facets on the same type");
                    }
                }
            }

            ValueRangeFacet minExclusive = (ValueRangeFacet)type.getFacet(typeof(MinExclusiveFacet));
            if (minExclusive != null)
            {
                // The other facet's value is brought to the base type first so that both values
                // can be compared in one ordering.
                minExclusive.convertToTargetType(@base, type.getConfiguration());
                // For example, maxExclusive 5 with minExclusive 5 leaves no value that is both
                // above and below 5, so equality is rejected too.
                if (SimpleTypeComparison.getInstance().compareItems(requiredValue, minExclusive.requiredValue) <= 0)
                {
                    {
                        throw new SchemaException("maxExclusive facet is less than or equal to minExclusive");
                    }
                }
            }

            ValueRangeFacet minInclusive = (ValueRangeFacet)type.getFacet(typeof(MinInclusiveFacet));
            if (minInclusive != null)
            {
                minInclusive.convertToTargetType(@base, type.getConfiguration());
                // For example, maxExclusive 5 with minInclusive 5 would need x >= 5 and x < 5,
                // which is impossible.
                if (SimpleTypeComparison.getInstance().compareItems(requiredValue, minInclusive.requiredValue) <= 0)
                {
                    {
                        throw new SchemaException("maxExclusive facet is less than or equal to minInclusive");
                    }
                }
            }

            // The essence of this part of the check is described as follows in XSD 1.0:
            // ("The value of minInclusive/maxInclusive must be a valid instance of the {base type definition}":
            // it's just our way of implementing that rule.
            if (@base is UserSimpleType)
            {
                ValueRangeFacet baseMinInclusive = (ValueRangeFacet)((UserSimpleType)@base).getFacet(typeof(MinInclusiveFacet));
                // A bound at or below the base's minInclusive would leave the restricted type with
                // no valid values.
                if (baseMinInclusive != null &&
                        SimpleTypeComparison.getInstance().compareItems(requiredValue, baseMinInclusive.requiredValue) <= 0)
                {
                    {
                        throw new SchemaException("The value of the maxExclusive facet is less than or equal to " +
                                                        "the minInclusive facet of the base type");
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
                    // The largest allowed value is one below the bound. For an xs:byte base,
                    // maxExclusive -128 gives -129, which is out of range and throws; non-integer
                    // bounds leave rangeOK true.
                    rangeOK = IntegerValue.checkRange(((Int64Value)requiredValue).longValue() - 1, builtInBase);
                }
                else if (requiredValue is BigIntegerValue)
                {
                    // Same subtraction for bounds beyond the long range, done in BigInteger so it
                    // cannot overflow.
                    rangeOK = IntegerValue.checkBigRange(BigInteger.Subtract(((BigIntegerValue)requiredValue).asBigInteger(), BigInteger.One), builtInBase);
                }
                if (!rangeOK)
                {
                    throw new SchemaException("The value of the maxExclusive facet is less than or equal to " +
                                                "the minInclusive of the built-in base type");
                }
            }
        }
    }

}
