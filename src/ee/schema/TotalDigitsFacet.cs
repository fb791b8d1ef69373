/*
 * Holds the totalDigits facet of a user simple type. setValue accepts only a positive integer.
 * checkFacetRestriction compares the value with the base type's own totalDigits facet, if it has
 * one.
 */
using Saxon.Ejava.lang;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema
{

/**
 * Schema component representing the totalDigits facet (to be inserted in Schema Component Model specification)
 */

public class TotalDigitsFacet : DigitsFacet {

    public override string getName() {
        return "totalDigits";
    }

    public override void setValue(string value) {

        int num;
        try {
            // A non-integer value such as "abc" makes ParseInt throw; this is reported as a
            // SchemaException.
            num = Utils.ParseInt(value);
        } catch (NumberFormatException) {
            throw new SchemaException("Value of " + getName() + " facet must be an integer");
        }
        // Zero and negative values are rejected; for example, "0" fails here.
        if (num <= 0) {
            throw new SchemaException("Value of totalDigits must be greater than zero");
        }
        setNumericValue(num);
    }

    public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler) {
        base.checkFacetRestriction(type, @base, compiler);
        if (@base is UserSimpleType) {
            // Only user-defined base types are checked; built-in bases skip the comparison.
            DigitsFacet baseFacet = (DigitsFacet)((UserSimpleType)@base).getFacet(typeof(TotalDigitsFacet));
            if (baseFacet != null) {
                int value = getNumericValue();
                int baseValue = baseFacet.getNumericValue();
                // For a base value of 5, a value of 6 is rejected here.
                if (value > baseValue) {
                    throw new SchemaException("The totalDigits facet must not exceed the value on the base type");
                }
                // A fixed base of 5 rejects even a smaller value such as 4.
                if (baseFacet.isFixed() && value != baseValue) {
                    throw new SchemaException("The totalDigits facet is fixed in the base type and cannot be varied");
                }
            }
        }
    }
}

}
