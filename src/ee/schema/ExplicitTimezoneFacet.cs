using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.z;
using Saxon.Hej.expr;


namespace Saxon.Eej.ee.schema {
    /// 
    /// An "explicitTimezone" facet in a simple type reatriction
    /// 
    public class ExplicitTimezoneFacet : Facet {
        /// <summary>
        /// Left at the enum default until setValue is called; getValue maps any value other than
        /// REQUIRED or OPTIONAL to "prohibited".
        /// </summary>
        private Optionality facetValue;
        public ExplicitTimezoneFacet() {
        }
        /// 
        /// The name of the facet
        /// 
        /// the name of the facet (a constant)
        public override string getName() {
            return "explicitTimezone";
        }

        /// 
        /// Get the value of the facet
        /// 
        /// the value of the facet, one of "required", "optional, "prohibited"
        public override UnicodeString getValue() {
            if (facetValue == Optionality.REQUIRED) {
                return BMPString.of("required");
            }
            if (facetValue == Optionality.OPTIONAL) {
                return BMPString.of("optional");
            }
            return BMPString.of("prohibited");
        }

        /// 
        /// Set the value of this facet
        /// 
        /// the lexical value, one of "required", "optional, "prohibited"
        public void setValue(string value) {
            switch (value) {
                case "required":
                    facetValue = Optionality.REQUIRED;
                    break;
                case "optional":
                    facetValue = Optionality.OPTIONAL;
                    break;
                case "prohibited":
                    facetValue = Optionality.PROHIBITED;
                    break;
                default:
                    // Matching is case-sensitive and exact, so "Required" or surrounding spaces
                    // are rejected.
                    throw new SchemaException("Value of explicitTimezone facet must be required, optional, or prohibited");
            }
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
            if (@base is UserAtomicType) {
                ExplicitTimezoneFacet superfacet =
                    (ExplicitTimezoneFacet)((UserAtomicType)@base).getFacet(typeof(ExplicitTimezoneFacet));
                if (superfacet != null) {
                    // A fixed base facet forbids any different value, even one that would
                    // otherwise be a legal restriction.
                    if (superfacet.isFixed() && facetValue != superfacet.facetValue) {
                        throw new SchemaException("The explicitTimezone facet is fixed in the base type and cannot be varied");
                    }

                    // A derived type may narrow "optional" to "required" or "prohibited", but
                    // cannot loosen a base that already requires or prohibits a timezone.
                    if (superfacet.facetValue == Optionality.PROHIBITED && facetValue != Optionality.PROHIBITED) {
                        throw new SchemaException("The explicitTimezone is prohibited in the base type so it must be prohibited in the derived type");
                    }

                    if (superfacet.facetValue == Optionality.REQUIRED && facetValue != Optionality.REQUIRED) {
                        throw new SchemaException("The explicitTimezone is required in the base type so it must be required in the derived type");
                    }
                }
            } else if (@base.getFingerprint() == 565 && facetValue != Optionality.REQUIRED) {
                // If applied to a dateTimeStamp without overriding
                throw new SchemaException("The explicitTimezone is required in the base type so it must be required in the derived type");
            }
        }

        /// 
        /// The method tests that a supplied value, which is always an instance of the base
        /// simple type, satisfies this facet - or in the case of a plural facet.
        /// such as pattern or enumeration, satisfies at least one of the permitted
        /// values of the facet
        /// 
        /// the AtomicValue to be tested
        /// true if the value conforms to the restriction imposed by this facet
        /// IllegalArgumentException if the supplied AtomicValue is not an instance of the base type for this
        ///                                  facet, or if it is not an atomic value
        public override bool testAtomicValue(AtomicValue value) {
            // Values that are not calendar values fail unless the facet is "optional"; otherwise
            // the value must have a timezone exactly when one is required.
            return facetValue == Optionality.OPTIONAL ||
                    value is CalendarValue &&
                    (facetValue == Optionality.REQUIRED) == ((CalendarValue)value).hasTimezone();
        }

        /// 
        /// Get the original version of this facet as a function item. In general this is a function
        /// whose arguments are the properties of the component, though in some cases the function also
        /// takes a second argument containing a supporting context.
        /// 
        /// a function item representing the component; or an empty
        /// sequence if the component is internal and therefore private
        public override Hej.om.Function getFacetAsFunctionItem() {
            ExplicitTimezoneFacet facet = this;
            CallableDelegate.Lambda body =
                (context, arguments) => {
                    string arg = arguments[0].head().getStringValue();
                    switch (arg) {
                        case "class":
                            return new StringValue(getName());
                        case "implementation":
                            return new ObjectValue<ExplicitTimezoneFacet>(facet);
                        case "value":
                            return new StringValue(getValue());
                        case "fixed":
                            return BooleanValue.get(isFixed());
                        default:
                            return EmptySequence.getInstance();
                    }
                };
            CallableDelegate callable = new CallableDelegate(body);
            return new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }
    }
}
