using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// A default or fixed value declared on an element or attribute. It keeps both the lexical form
    /// and a typed value, along with a hash used to compare values quickly.
    /// </summary>
    public class ValueConstraint
    {

        private readonly ValueConstraint.Variety variety;
        private UnicodeString lexicalForm;
        private AtomicSequence typedValue;
        /// <summary>
        /// Set only by setValue. It stays 0 while there is no typed value.
        /// </summary>
        private int comparisonHashCode;

        public class Variety
        {
            public static readonly Variety DEFAULT = new Variety("DEFAULT", InnerEnum.DEFAULT);
            public static readonly Variety FIXED = new Variety("FIXED", InnerEnum.FIXED);

            private static readonly List<Variety> valueList = new List<Variety>();

            static Variety()
            {
                valueList.Add(DEFAULT);
                valueList.Add(FIXED);
            }

            public enum InnerEnum
            {
                DEFAULT,
                FIXED
            }

            public readonly InnerEnum innerEnumValue;
            public readonly string nameValue;
            public readonly int ordinalValue;
            public static int nextOrdinal = 0;

            public static IList<Variety> values()
            {
                return valueList;
            }

            internal Variety(string name, InnerEnum innerEnum)
            {
                nameValue = name;
                // Ordinals are assigned in construction order, so DEFAULT is 0 and FIXED is 1.
                ordinalValue = nextOrdinal++;
                innerEnumValue = innerEnum;
            }
        }

        /**
         * Create a value constraint with a given variety and lexical form
         *
         * @param variety      the variety: default or fixed
         * @param lexicalForm  the lexical form used in the source schema definition
         */

        public ValueConstraint(Variety variety, UnicodeString lexicalForm)
        {
            this.variety = variety;
            this.lexicalForm = lexicalForm;
            if (lexicalForm != null)
            {
                // Until makeTypedValue runs, the typed value is the lexical form as an untyped
                // string. A null lexical form leaves the typed value null.
                setValue(new StringValue(lexicalForm));
            }
        }

        /**
         * Get the variety: default or fixed
         *
         * @return the variety
         */

        public Variety getVariety()
        {
            return variety;
        }

        /**
         * Get the lexical form used in the source schema definition
         *
         * @return the lexical form
         */

        public UnicodeString getLexicalForm()
        {
            return lexicalForm;
        }

        internal void setLexicalForm(UnicodeString value)
        {
            lexicalForm = value;
        }

        /**
         * Get the typed value of the default value
         *
         * @return the typed value
         */

        public AtomicSequence getValue()
        {
            return typedValue;
        }

        internal void setValue(AtomicSequence value)
        {
            typedValue = value;
            // The hash is cached together with the value, so matches and testFixedValue can reject
            // most values on the hash alone before the full equality check.
            comparisonHashCode = SimpleTypeComparison.getInstance().hash(value);
        }

        /**
         * Test whether a supplied value matches this value constraint
         *
         * @param supplied the value supplied in the document being validated
         * @return true if it matches
         */

        public bool matches(AtomicSequence supplied)
        {
            SimpleTypeComparison comparer = SimpleTypeComparison.getInstance();
            // The cheap hash comparison runs first. Equal hashes still go on to the full equality
            // test.
            return comparer.hash(supplied) == comparisonHashCode && comparer.equal(typedValue, supplied);
        }

        /**
         * Return the properties of the value constraint as a function item
         *
         * @return a function item containing the following components:
         *         "class": returns the string "Value Constraint"
         *         "variety": returns the string "default" or "fixed", as appropriate
         *         "value": returns the typed value of the value constraint, as a sequence of atomic values
         *         "lexical form": returns the lexical form of the value constraint
         */

        public Sequence asFunction()
        {
            var callable = new CallableDelegate((context, arguments) => {
                    string id = arguments[0].head().getStringValue();
                    switch (id)
                    {
                        case "class":
                        {
                            return StringValue.bmp("Value Constraint");
                        }
                        case "variety":
                        {
                            return StringValue.bmp(variety == ValueConstraint.Variety.FIXED ? "fixed" : "default");
                        }
                        case "value":
                        {
                            // If there is no typed value, the lexical form is returned as a string
                            // instead.
                            if (getValue() == null)
                            {
                                return new StringValue(getLexicalForm());
                            }
                            return getValue();
                        }
                        case "lexical form":
                        {
                            return new StringValue(getLexicalForm());
                        }
                        default:
                            return EmptySequence.getInstance();
                    }
                }
            );
            return new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }


        /**
         * Validate the value constraint, and create the typed value from the lexical form
         *
         * @param compiler   the compiler
         * @param stype      the simple type of the element or attribute
         * @param resolver   a namespace resolver to resolve any namespace prefixes in a QName or NOTATION value
         * @param loc        The location of the value constraint
         * @return true if valid, false if not; errors will also have been notified to the ErrorListener
         */

        internal bool makeTypedValue(SchemaCompiler compiler, SimpleType stype, NamespaceResolver resolver, Location loc)
        {
            // The lexical form is replaced by its whitespace-normalized form. From here on,
            // getLexicalForm returns the normalized text.
            lexicalForm = Whitespace.applyWhitespaceNormalization(stype.getWhitespaceAction(), lexicalForm);
            var rules = compiler.getConfiguration().getConversionRules();
            var valid = stype.validateContent(lexicalForm, resolver, rules);
            if (valid != null)
            {
                // invalid value
                var valueDesc = Err.wrap(lexicalForm, Err.VALUE);
                compiler.error((variety == ValueConstraint.Variety.FIXED ? "Fixed" : "Default") + " value " +
                               Err.wrap(valueDesc) + " does not not conform to the declared type: " +
                               valid.getMessage(), loc);
                return false;
            }
            try
            {
                // Namespace-sensitive types are typed through the resolver. The atomic path
                // converts from a string without prefix context, so it cannot handle them.
                if (stype.isNamespaceSensitive())
                {
                    setValue(stype.getTypedValue(lexicalForm, resolver, rules));
                }
                else if (stype.isAtomicType())
                {
                    setValue(Converter.convert(new StringValue(lexicalForm), (AtomicType)stype, rules));
                }
                else if (stype is AnySimpleType)
                {
                    setValue(new StringValue(lexicalForm));
                }
                else
                {
                    // For lists and non-namespace-sensitive unions, the typed value is replaced
                    // only while it still holds the single string set by the constructor.
                    if (getValue().getLength() == 1)
                    {
                        setValue(stype.getTypedValue(lexicalForm, null, rules));
                    }
                }
                return true;
            }
            catch (XPathException e)
            {
                // should not happen
                compiler.error(e.Message, loc);
                return false;
            }
        }

        /**
         * Test whether a supplied value satisfies this value constraint
         *
         * @param config   the Saxon configuration
         * @param value    the actual value supplied
         * @param type     the simple type to be used in testing:
         *                 the caller must supply the type and value as returned by readSelectionConstraintValue.
         * @param resolver   a namespace resolver to resolve any namespace prefixes in a QName or NOTATION value
         * @return true if the actual value matches any of the allowed values in the selection constraint.
         */

        public bool testFixedValue(Configuration config, UnicodeString value, SimpleType type, NamespaceResolver resolver)
        {
            // Only fixed constraints restrict the value. A default constraint accepts any value.
            if (variety != ValueConstraint.Variety.FIXED)
            {
                return true;
            }
            // May throw if the value is not valid for the type. The caller is expected to pass a
            // type and value that have already been checked.
            var typedValue = type.getTypedValue(value, resolver, config.getConversionRules());
            SimpleTypeComparison comparer = SimpleTypeComparison.getInstance();
            return comparer.hash(typedValue) == comparisonHashCode && comparer.equal(typedValue, getValue());
        }

        /**
         * Save this value constraint as part of a schema export file
         *
         * @param serializer the export file serializer
         */

        public void serialize(SchemaModelSerializer serializer)
        {
            serializer.startElement(variety == Variety.FIXED ? "fixed" : "default");
            // Both the lexical form and the typed value are written, so an import can restore the
            // constraint without parsing the lexical form again.
            serializer.emitAttribute("lexicalForm", getLexicalForm().ToString());
            serializer.emitTypedValue(getValue());
            serializer.endElement();
        }
    }
}
