/*
 * Base for the digit-counting facets, holding one integer limit that getValue renders as a decimal
 * string. checkFacetRestriction admits the facet only on atomic types whose primitive type is
 * xs:decimal or xs:integer. testAtomicValue counts integer and fraction digits in a value's string
 * form, comparing their sum with the limit for a TotalDigitsFacet and the fraction count alone
 * otherwise. getFacetAsFunctionItem exposes the facet as a one-argument function keyed by property
 * name.
 */
using System;


using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema
{
	/// <summary>
	/// This abstract class is used both in EE and also in PE
    /// </summary>
    public abstract class DigitsFacet : Facet
    {
        /// <summary>
        /// Limit set through setNumericValue; it is zero until set.
        /// </summary>
        private int requiredValue;

        public abstract void setValue(String value);

        public override UnicodeString getValue()
        {
            return BMPString.of(requiredValue.ToString() ?? "");
        }

        public int getNumericValue()
        {
            return requiredValue;
        }

        public void setNumericValue(int value)
        {
            requiredValue = value;
        }

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
        {
            if (!@base.isAtomicType())
            {
                throw new SchemaException("The " + getName() + " facet is not available on the non-atomic type " + type.getDescription());
            }
            // Other primitives, such as xs:double or xs:string, fail here.
            int prim = ((AtomicType)@base).getPrimitiveType();
            if (prim != StandardNames.XS_DECIMAL && prim != StandardNames.XS_INTEGER)
            {
                throw new SchemaException("The " + getName() + " facet is not allowed on a type derived from the type " + @base.getDescription());
            }
        }

        public override bool testAtomicValue(AtomicValue value)
        {
            // Any value that is not a DecimalValue fails the facet.
            if (!(value is DecimalValue))
            {
                return false;
            }
            String s = value.getStringValue();
            // A leading minus sign is dropped so that it is not counted as a digit.
            if (s[0] == '-')
            {
                s = s.Substring(1);
            }
            int intDigits, fractionDigits;
            int dot = s.IndexOf('.');
            if (dot < 0)
            {
                intDigits = s.Length;
                // A leading zero counts as no integer digit: "0.25" gives intDigits 0 and
                // fractionDigits 2.
                if (s[0] == '0')
                {
                    intDigits--;
                }
                fractionDigits = 0;
            }
            else
            {
                intDigits = dot;
                // For "-12.345", s is "12.345" and dot is 2, so intDigits is 2 and fractionDigits
                // is 6 - 2 - 1 = 3.
                fractionDigits = s.Length - intDigits - 1;
                if (s[0] == '0')
                {
                    intDigits--;
                }
            }
            // That example has 5 total digits, so it passes a limit of 5 but fails 4; a
            // fraction-digits limit compares only the 3.
            if (this is TotalDigitsFacet)
            {
                return intDigits + fractionDigits <= requiredValue;
            }
            else
            {
                return fractionDigits <= requiredValue;
            }
        }

        public override Function getFacetAsFunctionItem()
        {
            DigitsFacet facet = this;
            Sequence lambda( XPathContext context,  Sequence[] arguments)
            {
                String first = arguments[0].head().getStringValue();
                switch (first)
                {
                    case "class":
                        return new StringValue(getName());
                    case "implementation":
                        return new ObjectValue<DigitsFacet>(facet);
                    case "value":
                        {
                            // The limit is typed xs:positiveInteger for total digits and
                            // xs:nonNegativeInteger otherwise; other keys yield an empty sequence.
                            BuiltInAtomicType type = this is TotalDigitsFacet
                                    ? BuiltInAtomicType.POSITIVE_INTEGER : BuiltInAtomicType.NON_NEGATIVE_INTEGER;
                            return new Int64Value(requiredValue, type, false);
                        }
                    case "fixed":
                        return BooleanValue.get(isFixed());
                    default:
                        break;
                }
                return EmptySequence.getInstance();
            }

            Callable callable = new CallableDelegate(lambda);
            return new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }
    }
}
