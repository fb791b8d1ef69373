/*
 * Implements a list-level saxon:distinct facet whose only value is "true". checkFacetRestriction
 * limits it to list types, testAtomicValue accepts every item, and testListValue rejects a list in
 * which any two items compare equal. getFacetAsFunctionItem exposes the facet's properties as a
 * one-argument function.
 */
using System;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema {
    public class DistinctFacet : Facet {
        public DistinctFacet() {
        }

        public override String getName() {
            return "distinct";
        }

        public override UnicodeString getValue() {
            return BMPString.of("true");
        }

        public void setValue(String value) {
            // A null value is accepted as well as "true"; anything else, such as "false", is a
            // schema error.
            if (value != null && !value.Equals("true")) {
                throw new SchemaException("The only permitted value for saxon:distinct is 'true'");
            }
        }

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler) {
            if (!@base.isListType()) {
                throw new SchemaException("The saxon:distinct facet is allowed only on list types");
            }
        }

        public override bool testAtomicValue(AtomicValue value) {
            // Distinct is not a facet in the W3C spec. It constrains the whole list, not the individual items.
            return true;
        }

        public override bool testListValue(AtomicSequence value) {
            // Items are compared with SimpleTypeComparison, and add returns false once an equal
            // item is already in the set, so the list (1, 2, 1) fails at its third item.
            CustomSet<AtomicSequence> set = new CustomSet<AtomicSequence>(SimpleTypeComparison.getInstance());
            foreach (AtomicValue av in value) {
                if (!set.add(av)) {
                    return false;
                }
            }
            return true;
        }

        public override Function getFacetAsFunctionItem() {
            DistinctFacet facet = this;

            Sequence lambda( XPathContext context,  Sequence[] arguments) {
                String first = arguments[0].head().getStringValue();
                // Keys other than class, implementation, value and fixed give an empty sequence.
                switch (first) {
                    case "class":
                        return new StringValue(getName());
                    case "implementation":
                        return new ObjectValue<DistinctFacet>(facet);
                    case "value":
                        // The value key always yields the string "true", since getValue is
                        // constant.
                        return new StringValue(getValue());
                    case "fixed":
                        return BooleanValue.get(isFixed());
                    default:
                        return EmptySequence.getInstance();
                }
            }

            Callable callable = new CallableDelegate(lambda);
            return new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }
    }
}
