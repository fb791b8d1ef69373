using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Ejava.lang;
using Saxon.Eej.config;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.lib;
using Saxon.Hej.value;
using Saxon.Hej.z;


namespace Saxon.Eej.ee.schema {
    /// 
    /// An enumeration facet in a simple type reatriction.
    /// 
    public class EnumerationFacet : Facet {
        internal NamespaceResolver namespaceContext;
        /// <summary>
        /// Filled lazily by getTypedValue and then reused on every later call, whatever type or
        /// rules are passed.
        /// </summary>
        private Sequence typedValue;
        private UnicodeString value;
        /// 
        /// The name of the facet
        /// 
        /// the name of the facet (a constant)
        public override string getName() {
            return "enumeration";
        }

        /// 
        /// Get the value of the facet
        /// 
        /// For an enumeration facet, the value is a space-separated list of the permitted values.
        /// This method returns that value in its original lexical form.
        /// the value of the facet in a unicode string
        public override UnicodeString getValue() {
            return value;    // intentional exposure of internal representation
        }
        /// 
        /// Get the namespace context used for any QNames or NOTATION values in the value of the
        /// enumeration facet
        /// 
        /// the namespace context
        public NamespaceResolver getNamespaceContext() {
            return namespaceContext;
        }
        /// 
        /// Set the lexical value of the enumeration facet
        /// 
        /// the value to set
        public void setValue(string value) {
            // The lexical value is tidied as it is stored, so getValue returns the tidied form.
            this.value = StringView.of(value).tidy();
        }
        /// 
        /// Get the typed value of the enumeration facet, that is, the typed value corresponding
        /// to this value of the enumeration facet
        /// 
        /// The type against which the value of the facet should be checked (should be the primitive type)
        /// the rules for converting strings to other types
        /// a sequence of atomic values
        public AtomicSequence getTypedValue(SimpleType type, ConversionRules rules) {
            // The first successful conversion is cached; later calls ignore the supplied type and
            // rules and return the cached sequence.
            if (typedValue != null) {
                return (AtomicSequence)typedValue;
            }
            try {
                typedValue = type.getTypedValue(getValue(), namespaceContext, rules);
                return (AtomicSequence)typedValue;
            } catch (XPathException err) {
                // Conversion failures are reported as schema errors because the facet value does
                // not belong to the base type's value space.
                throw new SchemaException(err);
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
            // The configuration's rules are copied before the notation set is attached, so the
            // shared rules stay unchanged.
            ConversionRules rules = type.getConfiguration().getConversionRules().copy();
            rules.setNotationSet(compiler.getPreparedSchema());
            if (@base is UserAtomicType) {
                // we do the full checking only for atomic values, because list and union facet values
                // are built from their component values
                getTypedValue(@base, rules);
                // We don't use the result, we just save it in the facet so it can be accessed at run-time.
                // We can't report an error at this stage - it must wait until a context is available.
            } else {
                // QName and NOTATION values cannot be checked without prefix bindings, so a
                // namespace-sensitive base type needs a namespace context.
                if (namespaceContext == null && @base.isNamespaceSensitive()) {
                    throw new SchemaException("No namespace context available for checking enumeration QName");
                }
                ValidationFailure err = @base.validateContent(getValue(), namespaceContext, rules);
                if (err != null) {
                    throw new SchemaException(
                        "Enumeration value " + Err.wrap(value) +
                            " is not permitted by the base type " + @base.getDescription() + ": " + err.getMessage());
                }
            }
        }
        /// 
        /// Set the namespace context to be used when interpreting enumeration keys
        /// 
        /// the namespace context. Should contain bindings for all in-scope prefixes
        /// including the default namespace and the "xml" namespace
        public void setNamespaceContext(NamespaceResolver map) {
            namespaceContext = map;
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
            // This facet always accepts the value; the checking of enumeration values against a
            // type is done through EnumerationFacetSet.
            return true;
        }

        /// 
        /// Get the original version of this facet as a function item. In general this is a function
        /// whose arguments are the properties of the component, though in some cases the function also
        /// takes a second argument containing a supporting context.
        /// 
        /// a function item representing the component; or an empty
        /// sequence if the component is internal and therefore private
        public override Hej.om.Function getFacetAsFunctionItem() {
            throw new UnsupportedOperationException();
        }
    }
}
