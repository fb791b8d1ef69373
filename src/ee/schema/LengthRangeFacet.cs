/*
 * Shared base for the length, minLength and maxLength facets. It stores one non-negative
 * requiredLength and leaves the comparison itself to each subclass's testLength. Strings are
 * measured with length32, hexBinary and base64Binary values by octet count, and list values by
 * item count. getFacetAsFunctionItem exposes the class, implementation, value and fixed properties
 * through a one-argument function.
 */
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Hej.expr.parser;
using Saxon.Ejava.util.function;
using Saxon.Hej.s9api;
using Saxon.Eej.config;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Impl.Helpers;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Abstract superclass for length, minLength, maxLength facets (counting characters or octets)
    /// </summary>

    public abstract class LengthRangeFacet : Facet
    {

        /// <summary>
        /// Sibling facets read this directly during restriction checks; both setters reject
        /// negative values.
        /// </summary>
        internal int requiredLength;


        public override abstract bool testLength(int actualLength);

        public override bool testListValue(AtomicSequence value)
        {
            // A list is measured by its item count, so a three-item list passes a length facet of
            // 3.
            return testLength(value.getLength());
        }

        public override UnicodeString getValue()
        {
            // The value is exposed as its decimal text, for example "5".
            return BMPString.of(requiredLength.ToString() ?? "");
        }

        public override long toLong()
        {
            return requiredLength;
        }

        /**
         * Set the value of the length facet
         *
         * @param value the value of the length facet
         * @throws IllegalArgumentException if the length is less than zero
         */

        public void setNumericValue(int value)
        {
            // A negative value is rejected with IllegalArgumentException, whereas setValue reports
            // the same condition as a SchemaException.
            if (value < 0)
            {
                throw new IllegalArgumentException("length facet < 0");
            }
            requiredLength = value;
        }

        /**
        * Set the value of the length facet
        *
        * @param value the value of the length facet
        * @throws SchemaException if the value is not a valid instance of xs:nonNegativeInteger
        */
        public void setValue(string value)
        {
            try
            {
                // Text that does not parse as an int becomes a SchemaException naming the facet;
                // the sign check runs only after a successful parse.
                requiredLength = Utils.ParseInt(value);
            }
            catch (NumberFormatException)
            {
                throw new SchemaException("Value of " + getName() + " facet " + Err.wrap(value, Err.VALUE) + " is not an integer");
            }
            // Zero passes; only negative values are rejected here.
            if (requiredLength < 0)
            {
                throw new SchemaException("Value of " + getName() + " facet " + Err.wrap(value, Err.VALUE) + " must be a positive integer");
            }
        }


        public override bool testAtomicValue(AtomicValue value)
        {
            if (value is StringValue)
            {
                // Each kind is measured in its own unit: for example, hexBinary "0A1B" is 2
                // octets, so length 2 passes and length 4 fails.
                return testLength(((StringValue)value).length32());
            }
            else if (value is HexBinaryValue) {
                return testLength(((HexBinaryValue) value).getLengthInOctets());
            }
            else if (value is Base64BinaryValue) {
                return testLength(((Base64BinaryValue) value).getLengthInOctets());
            }
            else if (value is QualifiedNameValue)
            {
                // allow attempt to apply length facet when validation a string value
                // against union with QName member
                return true;
            }
            else
            {
                // Any other atomic type reaching a length facet is treated as an internal error,
                // not as a validation failure.
                throw new AssertionError("Length facet found on unexpected type");
            }
        }

        protected LengthRangeFacet() { }

        public override Function getFacetAsFunctionItem()
        {
            Callable c = new FacetPropertyCallable(this);
            return new CallableFunction(1, c, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }

        /// <summary>
        /// Implements the property function; each call reads the facet's current state.
        /// </summary>
        private class FacetPropertyCallable : Callable
        {
            private readonly LengthRangeFacet facet;

            public FacetPropertyCallable(LengthRangeFacet facet)
            {
                this.facet = facet;
            }

            public Sequence call(XPathContext context, Sequence[] arguments)
            {
                string p = arguments[0].head().getStringValue();
                switch (p)
                {
                    case "class":
                        return new StringValue(facet.getName());
                    case "implementation":
                        return new ObjectValue<LengthRangeFacet>(facet);
                    case "value":
                        // The value is returned as xs:nonNegativeInteger, matching the
                        // non-negative rule the setters keep.
                        return new Int64Value(facet.requiredLength, BuiltInAtomicType.NON_NEGATIVE_INTEGER, false);
                    case "fixed":
                        return BooleanValue.get(facet.isFixed());
                    default:
                        // Any unrecognised property name yields the empty sequence.
                        return EmptySequence.getInstance();
                }
            }
        }
    }

}
