// Plain stand-in for the core engine's StringConverter: only the members that src/ uses.
using System;
using System.Text.RegularExpressions;
using System.Xml;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>Converts strings (lexical forms) to atomic values of one type, or reports why they are invalid.</summary>
    public abstract class StringConverter : Converter
    {
        protected StringConverter()
        {
        }

        protected StringConverter(ConversionRules rules) : base(rules)
        {
        }

        public abstract ConversionResult convertString(UnicodeString input);

        /// <summary>Null if the string is a valid lexical form, else the failure.</summary>
        public virtual ValidationFailure validate(UnicodeString input)
        {
            return convertString(input) as ValidationFailure;
        }

        public override ConversionResult convert(AtomicValue input)
        {
            return convertString(input.getUnicodeStringValue());
        }

        /// <summary>A converter that resolves prefixes with the given resolver (only namespace-sensitive types need one).</summary>
        public virtual Converter setNamespaceResolver(NamespaceResolver resolver)
        {
            return this;
        }

        protected static ValidationFailure invalid(UnicodeString input, AtomicType type, string reason)
        {
            return new ValidationFailure("Cannot convert string \"" + input + "\" to " + type.getDisplayName()
                                         + (reason == null ? "" : ": " + reason), "FORG0001");
        }

        /// <summary>xs:boolean: "true", "false", "1", "0" (whitespace collapsed).</summary>
        public sealed class StringToBoolean : StringConverter
        {
            public static readonly StringToBoolean INSTANCE = new StringToBoolean();

            public override ConversionResult convertString(UnicodeString input)
            {
                switch (Whitespace.trim(input.ToString()))
                {
                    case "true":
                    case "1":
                        return BooleanValue.TRUE;
                    case "false":
                    case "0":
                        return BooleanValue.FALSE;
                    default:
                        return invalid(input, BuiltInAtomicType.BOOLEAN, null);
                }
            }
        }

        /// <summary>xs:language: a tag such as "en" or "en-GB".</summary>
        public sealed class StringToLanguage : StringConverter
        {
            public static readonly StringToLanguage INSTANCE = new StringToLanguage();
            private static readonly Regex LANGUAGE = new Regex("^[a-zA-Z]{1,8}(-[a-zA-Z0-9]{1,8})*$");

            public override ConversionResult convertString(UnicodeString input)
            {
                string s = Whitespace.collapseWhitespace(input.ToString());
                if (!LANGUAGE.IsMatch(s))
                {
                    return invalid(input, BuiltInAtomicType.LANGUAGE, null);
                }
                return new StringValue(s, BuiltInAtomicType.LANGUAGE);
            }
        }

        /// <summary>A user type restricting xs:string directly: whitespace per the type, then its facets.</summary>
        public sealed class StringToStringSubtype : StringConverter
        {
            private readonly AtomicType targetType;

            public StringToStringSubtype(ConversionRules rules, AtomicType targetType) : base(rules)
            {
                this.targetType = targetType;
            }

            public override ConversionResult convertString(UnicodeString input)
            {
                UnicodeString s = Whitespace.applyWhitespaceNormalization(targetType.getWhitespaceAction(), input);
                ValidationFailure f = targetType.validate(new StringValue(s), s, conversionRules);
                if (f != null)
                {
                    return f;
                }
                return new StringValue(s, targetType);
            }
        }

        /// <summary>A user type restricting a built-in subtype of xs:string (xs:token ...): the built-in rules, then the type's facets.</summary>
        public sealed class StringToDerivedStringSubtype : StringConverter
        {
            private readonly AtomicType targetType;

            public StringToDerivedStringSubtype(ConversionRules rules, AtomicType targetType) : base(rules)
            {
                this.targetType = targetType;
            }

            public override ConversionResult convertString(UnicodeString input)
            {
                UnicodeString s = Whitespace.applyWhitespaceNormalization(targetType.getWhitespaceAction(), input);
                ConversionResult builtIn = ((AtomicType)targetType.getBuiltInBaseType()).getStringConverter(conversionRules).convertString(s);
                if (builtIn is ValidationFailure)
                {
                    return builtIn;
                }
                ValidationFailure f = targetType.validate(new StringValue(s), s, conversionRules);
                if (f != null)
                {
                    return f;
                }
                return new StringValue(s, targetType);
            }
        }

        /// <summary>A user type derived from a non-string type: parse as the primitive type, then down-cast.</summary>
        public sealed class StringToNonStringDerivedType : StringConverter
        {
            private readonly StringConverter phaseOne;
            private readonly Converter phaseTwo;

            public StringToNonStringDerivedType(StringConverter phaseOne, Converter phaseTwo)
            {
                this.phaseOne = phaseOne;
                this.phaseTwo = phaseTwo;
            }

            public override ConversionResult convertString(UnicodeString input)
            {
                ConversionResult r = phaseOne.convertString(input);
                if (r is ValidationFailure)
                {
                    return r;
                }
                return phaseTwo is DownCastingConverter down ? down.convert(r.asAtomic(), input) : phaseTwo.convert(r.asAtomic());
            }

            public override Converter setNamespaceResolver(NamespaceResolver resolver)
            {
                return new StringToNonStringDerivedType((StringConverter)phaseOne.setNamespaceResolver(resolver), phaseTwo);
            }
        }

        /// <summary>
        /// The converter for a built-in atomic type: strings, booleans, numbers, URIs, binary types,
        /// QNames, notations, dates, times and durations are parsed here.
        /// </summary>
        public sealed class StringToBuiltIn : StringConverter
        {
            private readonly BuiltInAtomicType type;
            private readonly NamespaceResolver resolver;

            public StringToBuiltIn(BuiltInAtomicType type, ConversionRules rules) : this(type, rules, null)
            {
            }

            private StringToBuiltIn(BuiltInAtomicType type, ConversionRules rules, NamespaceResolver resolver) : base(rules)
            {
                this.type = type;
                this.resolver = resolver;
            }

            public override Converter setNamespaceResolver(NamespaceResolver resolver)
            {
                return new StringToBuiltIn(type, conversionRules, resolver);
            }

            public override ConversionResult convertString(UnicodeString input)
            {
                string s = Whitespace.applyWhitespaceNormalization(type.getWhitespaceAction(), input).ToString();
                BuiltInAtomicType prim = (BuiltInAtomicType)type.getPrimitiveItemType();
                if (type == BuiltInAtomicType.ANY_ATOMIC)
                {
                    return invalid(input, type, "the type is abstract");
                }
                if (prim == BuiltInAtomicType.STRING)
                {
                    return convertToString(input, s);
                }
                if (prim == BuiltInAtomicType.UNTYPED_ATOMIC)
                {
                    return new UntypedAtomicValue(s);
                }
                if (prim == BuiltInAtomicType.BOOLEAN)
                {
                    return StringToBoolean.INSTANCE.convertString(input);
                }
                if (prim == BuiltInAtomicType.INTEGER)
                {
                    ConversionResult r = IntegerValue.stringToInteger(s);
                    if (r is ValidationFailure || type == BuiltInAtomicType.INTEGER)
                    {
                        return r;
                    }
                    IntegerValue iv = (IntegerValue)r;
                    if (!IntegerValue.checkBigRange(iv.asBigInteger(), type))
                    {
                        return invalid(input, type, "value out of range");
                    }
                    return iv.copyAsSubType(type);
                }
                if (prim == BuiltInAtomicType.DECIMAL)
                {
                    return BigDecimalValue.makeDecimalValue(s, true);
                }
                StringToDouble std = conversionRules == null ? StringToDouble.getInstance() : conversionRules.getStringToDoubleConverter();
                if (prim == BuiltInAtomicType.DOUBLE)
                {
                    return std.convertString(input);
                }
                if (prim == BuiltInAtomicType.FLOAT)
                {
                    ConversionResult d = std.convertString(input);
                    return d is ValidationFailure ? invalid(input, type, null) : new FloatValue((float)((DoubleValue)d).getDoubleValue());
                }
                if (prim == BuiltInAtomicType.ANY_URI)
                {
                    // URIs are checked here with the StandardURIChecker whatever the conversion
                    // rules say, unlike Saxon, where the URI checker held by the conversion rules
                    // decides.
                    return Saxon.Hej.lib.StandardURIChecker.getInstance().isValidURI(s) ? new AnyURIValue(s) : invalid(input, type, null);
                }
                if (prim == BuiltInAtomicType.BASE64_BINARY)
                {
                    try
                    {
                        return new Base64BinaryValue(StringView.of(s));
                    }
                    catch (Saxon.Hej.trans.XPathException)
                    {
                        return invalid(input, type, null);
                    }
                }
                if (prim == BuiltInAtomicType.HEX_BINARY)
                {
                    try
                    {
                        return new HexBinaryValue(Convert.FromHexString(s));
                    }
                    catch (FormatException)
                    {
                        return invalid(input, type, null);
                    }
                }
                if (prim == BuiltInAtomicType.QNAME)
                {
                    return convertToQName(input, s);
                }
                if (prim == BuiltInAtomicType.NOTATION)
                {
                    ConversionResult q = convertToQName(input, s);
                    if (q is ValidationFailure)
                    {
                        return q;
                    }
                    QNameValue name = (QNameValue)q;
                    NotationSet notations = conversionRules?.getNotationSet();
                    if (notations != null && !notations.isDeclaredNotation(name.getNamespaceURI(), name.getLocalName()))
                    {
                        return invalid(input, type, "notation " + name.getStringValue() + " is not declared in the schema");
                    }
                    return new NotationValue(name.getPrefix(), name.getNamespaceURI(), name.getLocalName());
                }
                if (prim == BuiltInAtomicType.DATE_TIME)
                {
                    return convertToDateTime(input, s);
                }
                try
                {
                    if (prim == BuiltInAtomicType.DATE)
                    {
                        return new DateValue(StringView.of(s), conversionRules);
                    }
                    if (prim == BuiltInAtomicType.TIME)
                    {
                        return new TimeValue(StringView.of(s));
                    }
                    if (GDateValue.isGDateType(prim))
                    {
                        return new GDateValue(prim, StringView.of(s), conversionRules);
                    }
                    if (prim == BuiltInAtomicType.DURATION)
                    {
                        DurationValue d = DurationValue.makeDuration(StringView.of(s),
                            !type.derivesFrom(BuiltInAtomicType.DAY_TIME_DURATION), !type.derivesFrom(BuiltInAtomicType.YEAR_MONTH_DURATION));
                        return type == BuiltInAtomicType.YEAR_MONTH_DURATION ? d.copyAsSubType(type) : d;
                    }
                }
                catch (Saxon.Hej.trans.XPathException)
                {
                    return invalid(input, type, null);
                }
                throw new NotSupportedException("Converting a string to " + type.getDisplayName() + ": needs the full engine, which this stand-in does not contain");
            }

            private ConversionResult convertToString(UnicodeString input, string s)
            {
                if (type == BuiltInAtomicType.STRING)
                {
                    return new StringValue(s);
                }
                try
                {
                    if (type.derivesFrom(BuiltInAtomicType.NCNAME))
                    {
                        XmlConvert.VerifyNCName(s);
                    }
                    else if (type.derivesFrom(BuiltInAtomicType.NAME))
                    {
                        XmlConvert.VerifyName(s);
                    }
                    else if (type.derivesFrom(BuiltInAtomicType.NMTOKEN))
                    {
                        XmlConvert.VerifyNMTOKEN(s);
                    }
                    else if (type.derivesFrom(BuiltInAtomicType.LANGUAGE))
                    {
                        return StringToLanguage.INSTANCE.convertString(input);
                    }
                }
                catch (Exception e) when (e is XmlException || e is ArgumentException)
                {
                    return invalid(input, type, e.Message);
                }
                return new StringValue(s, type);
            }

            private ConversionResult convertToQName(UnicodeString input, string s)
            {
                if (resolver == null)
                {
                    throw new NotSupportedException("Converting a string to xs:QName needs a namespace resolver");
                }
                int colon = s.IndexOf(':');
                string prefix = colon < 0 ? "" : s.Substring(0, colon);
                string local = colon < 0 ? s : s.Substring(colon + 1);
                try
                {
                    XmlConvert.VerifyNCName(local);
                    if (prefix.Length > 0)
                    {
                        XmlConvert.VerifyNCName(prefix);
                    }
                }
                catch (Exception e) when (e is XmlException || e is ArgumentException)
                {
                    return invalid(input, type, e.Message);
                }
                string uri = resolver.getURIForPrefix(prefix, true);
                if (uri == null)
                {
                    ValidationFailure f = invalid(input, type, "namespace prefix " + prefix + " has not been declared");
                    f.setErrorCode("FONS0004");
                    return f;
                }
                return new QNameValue(new StructuredQName(prefix, uri, local), type);
            }

            private ConversionResult convertToDateTime(UnicodeString input, string s)
            {
                DateTimeValue v;
                try
                {
                    v = new DateTimeValue(StringView.of(s), conversionRules);
                }
                catch (Saxon.Hej.trans.XPathException)
                {
                    return invalid(input, type, null);
                }
                if (type == BuiltInAtomicType.DATE_TIME_STAMP && !v.hasTimezone())
                {
                    return invalid(input, type, "a timezone is required");
                }
                return type == BuiltInAtomicType.DATE_TIME ? v : v.copyAsSubType(type);
            }
        }
    }
}
