using Saxon.Hej.type;
using Saxon.Ejava.lang;


namespace Saxon.Eej.ee.schema {
    /// 
    /// A "fraction digits" facet in a simple type reatriction. This specifies the maximum length
    /// in digits of the fractional part of a decimal value.
    /// 
    public class FractionDigitsFacet : DigitsFacet {
        /// 
        /// The name of the facet
        /// 
        /// the name of the facet (a constant)
        public override string getName() {
            return "fractionDigits";
        }
        /// 
        /// Set the string value of the required number of fraction digits
        /// 
        /// the supplied value
        public override void setValue(string value) {
            int val;
            try {
                val = Saxon.Impl.Helpers.Utils.ParseInt(value);
            } catch (NumberFormatException) {
                throw new SchemaException("Value of fractionDigits must be an integer");
            }
            // Zero is allowed and means no fractional digits.
            if (val < 0) {
                throw new SchemaException("Value of fractionDigits must not be negative");
            }
            setNumericValue(val);
        }

        /// 
        /// Check for allowable values of the facet (that is the values in any base types
        /// are a subset of this one)
        /// 
        /// the type against which the facet value is to be tested
        /// the base type
        /// the schema compiler
        /// If the facet checking fails for any reason, including when the value of the facet does
        /// not fall within the value space of the base type
        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler) {
            // Runs the DigitsFacet checks first, before the rules specific to fraction digits.
            base.checkFacetRestriction(type, @base, compiler);
            // A base whose primitive type has this fingerprint only allows fractionDigits of zero,
            // per the error message.
            if (((AtomicType)@base).getPrimitiveType() == 533 && getNumericValue() != 0) {
                throw new SchemaException("The fractionDigits facet on an integer type must be zero");
            }
            TotalDigitsFacet tdf =
                (TotalDigitsFacet)type.getFacet(typeof(TotalDigitsFacet));
            // For example, totalDigits=3 with fractionDigits=5 is rejected, since the fraction
            // cannot have more digits than the whole number.
            if (tdf != null && tdf.getNumericValue() < getNumericValue()) {
                throw new SchemaException("The fractionDigits facet exceeds the totalDigits");
            }

            if (@base is UserSimpleType) {
                DigitsFacet baseDigits =
                    (DigitsFacet)((UserSimpleType)@base).getFacet(typeof(FractionDigitsFacet));
                if (baseDigits != null) {
                    // A restriction may only tighten the limit: base fractionDigits=4 allows 2 but
                    // not 6.
                    if (getNumericValue() > baseDigits.getNumericValue()) {
                        throw new SchemaException("The fractionDigits facet must not exceed the value on the base type");
                    }
                    // A fixed base value must be repeated exactly, even if a smaller value would
                    // otherwise be a valid restriction.
                    if (baseDigits.isFixed() && getNumericValue() != baseDigits.getNumericValue()) {
                        throw new SchemaException("The fractionDigits facet is fixed in the base type and cannot be varied");
                    }
                }
            }
        }
    }
}
