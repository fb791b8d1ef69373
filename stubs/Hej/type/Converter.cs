// Plain stand-in for the core engine's Converter: only the members that src/ uses.
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>Converts atomic values to a target type (casting); failures come back as ValidationFailure.</summary>
    public abstract class Converter
    {
        protected ConversionRules conversionRules;

        protected Converter()
        {
        }

        protected Converter(ConversionRules rules)
        {
            conversionRules = rules;
        }

        public abstract ConversionResult convert(AtomicValue input);

        /// <summary>
        /// Casts a value to the target type: numbers between numeric types, anything to string
        /// types, and strings (or anything, through its string value) to other types by parsing.
        /// Throws the failure as an exception if the cast is not possible.
        /// </summary>
        public static AtomicValue convert(AtomicValue value, AtomicType targetType, ConversionRules rules)
        {
            AtomicType sourceType = value.getItemType();
            if (sourceType.isSameType(targetType))
            {
                return value;
            }
            BuiltInAtomicType targetPrimitive = (BuiltInAtomicType)targetType.getPrimitiveItemType();
            if (value is NumericValue n && targetPrimitive.getUType().overlaps(UType.NUMERIC))
            {
                AtomicValue prim = convertNumeric(n, targetPrimitive);
                if (targetType is BuiltInAtomicType && targetType != targetPrimitive)
                {
                    return targetType.getStringConverter(rules).convertString(prim.getUnicodeStringValue()).asAtomic();
                }
                if (targetType is BuiltInAtomicType)
                {
                    return prim;
                }
                return new DownCastingConverter(targetType, rules).convert(prim).asAtomic();
            }
            if (value is BooleanValue b && targetPrimitive.getUType().overlaps(UType.NUMERIC))
            {
                return convert(Int64Value.makeIntegerValue(b.getBooleanValue() ? 1 : 0), targetType, rules);
            }
            if (value is NumericValue num && targetPrimitive == BuiltInAtomicType.BOOLEAN)
            {
                return BooleanValue.get(num.effectiveBooleanValue());
            }
            return targetType.getStringConverter(rules).convertString(value.getUnicodeStringValue()).asAtomic();
        }

        private static AtomicValue convertNumeric(NumericValue n, BuiltInAtomicType target)
        {
            if (target == BuiltInAtomicType.DOUBLE)
            {
                return new DoubleValue(n.getDoubleValue());
            }
            if (target == BuiltInAtomicType.FLOAT)
            {
                return new FloatValue(n.getFloatValue());
            }
            if (target == BuiltInAtomicType.INTEGER)
            {
                if (n is IntegerValue)
                {
                    return n;
                }
                if (n is DecimalValue)
                {
                    return IntegerValue.makeIntegerValue((System.Numerics.BigInteger)Singulink.Numerics.BigDecimal.Truncate(n.getDecimalValue()));
                }
                return IntegerValue.fromDouble(n.getDoubleValue());
            }
            if (target == BuiltInAtomicType.DECIMAL)
            {
                return n is DecimalValue ? n : new BigDecimalValue(n.getDecimalValue());
            }
            throw new XPathException("Cannot convert " + n.getItemType().getDisplayName() + " to " + target.getDisplayName(), "XPTY0004");
        }

        /// <summary>Converts a value of a primitive type to a subtype, checking the subtype's facets.</summary>
        public sealed class DownCastingConverter : Converter
        {
            private readonly AtomicType targetType;

            public DownCastingConverter(AtomicType targetType, ConversionRules rules) : base(rules)
            {
                this.targetType = targetType;
            }

            public override ConversionResult convert(AtomicValue input)
            {
                return convert(input, input.getUnicodeStringValue());
            }

            /// <summary>Down-casts a value parsed from the given lexical form, against which the subtype is checked as written.</summary>
            public ConversionResult convert(AtomicValue input, UnicodeString lexicalForm)
            {
                ValidationFailure f = targetType.validate(input, lexicalForm, conversionRules);
                if (f != null)
                {
                    return f;
                }
                return input.copyAsSubType(targetType);
            }
        }
    }
}
