/*
 * Wraps an Assertion so an assert facet on a simple type can take part in facet checking. The
 * single-argument test methods throw because an assertion needs a validation context. The
 * overloads that take ConversionRules pass both atomic and list values to Assertion.testSimple.
 * Serialization nests the assertion's own element inside an assert element.
 */
using System;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema
{
    public class AssertionFacet : Facet
    {

        internal Assertion assertion;

        public AssertionFacet(Assertion assertion)
        {
            this.assertion = assertion;
        }

        public override String getName()
        {
            return "assertion";
        }

        public override String getConstraintName()
        {
            return "cvc-assertions-valid";
        }

        public override UnicodeString getValue()
        {
            return StringView.tidy(assertion.getConditionText());
        }

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
        {
        }

        public override Boolean testAtomicValue(AtomicValue value)
        {
            // Without ConversionRules there is no context in which to evaluate the condition.
            throw new UnsupportedOperationException("Validation context required");
        }

        public Boolean testAtomicValue(AtomicValue value, ConversionRules validationContext)
        {
            return assertion.testSimple(value, validationContext);
        }

        public override Boolean testListValue(AtomicSequence value)
        {
            throw new UnsupportedOperationException("Validation context required");
        }

        public Boolean testListValue(AtomicSequence value, ConversionRules rules)
        {
            return assertion.testSimple(value, rules);
        }

        public override void serializeFacet(SchemaModelSerializer serializer) {
            // Writes fixed="true" only when the facet is fixed; the assertion element then goes
            // inside the assert element.
            serializer.startElement("assert");
            if (isFixed())
            {
                serializer.emitAttribute("fixed", "true");
            }
            assertion.serialize(serializer);
            serializer.endElement();
        }

        public override Function getFacetAsFunctionItem()
        {
            AssertionFacet facet = this;
            CallableFunction fn = new CallableFunction(1, new CallableDelegate(
        (context, arguments) => {
            switch (arguments[0].head().getStringValue())
            {
                case "class":
                    return new StringValue(getName());
                case "implementation":
                    return new ObjectValue<AssertionFacet>(facet);
                case "value":
                    // The "value" property delegates to the wrapped assertion, so its function
                    // item supplies "test" and the other assertion properties.
                    return assertion.getComponentAsFunction();
                default:
                    return EmptySequence.getInstance();
            }
        }), SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
            return fn;
        }


    }
}
