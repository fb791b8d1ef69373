/*
 * Implements maxInclusive, where a value equal to the bound passes because any comparison result
 * of zero or less is accepted. checkFacetRestriction adds two checks to the inherited ones. The
 * bound must be strictly above any minExclusive on the type, and not below any minInclusive.
 */
using Saxon.Hej.expr.sort;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// Schema component corresponding to a <maxInclusive> element within a <simpleType> element in
    /// a schema document
    /// </summary>

    public class MaxInclusiveFacet : ValueRangeFacet
    {

        public override string getName()
        {
            return "maxInclusive";
        }

        protected internal override bool testComparisonOK(int comparisonResult)
        {
            return comparisonResult <= 0;
        }

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
        {
            base.checkFacetRestriction(type, @base, compiler);
            ValueRangeFacet minEx = (ValueRangeFacet)type.getFacet(typeof(MinExclusiveFacet));
            if (minEx != null)
            {
                minEx.convertToTargetType(@base, type.getConfiguration());
                // For example, maxInclusive 5 with minExclusive 5 leaves no value, so equality
                // throws.
                if (SimpleTypeComparison.getInstance().compareItems(requiredValue, minEx.requiredValue) <= 0)
                {
                    {
                        throw new SchemaException("maxInclusive facet is less than or equal to minExclusive");
                    }
                }
            }

            ValueRangeFacet minInc = (ValueRangeFacet)type.getFacet(typeof(MinInclusiveFacet));
            if (minInc != null)
            {
                minInc.convertToTargetType(@base, type.getConfiguration());
                // Only a strictly smaller bound throws, so maxInclusive 5 with minInclusive 5 is
                // accepted and admits exactly the value 5.
                if (SimpleTypeComparison.getInstance().compareItems(requiredValue, minInc.requiredValue) < 0)
                {
                    {
                        throw new SchemaException("maxInclusive facet is less than or equal to minInclusive");
                    }
                }
            }
        }
    }

}
