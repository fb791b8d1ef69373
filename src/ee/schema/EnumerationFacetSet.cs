using Saxon.Hej.str;
using Saxon.Hej.type;
using System.Collections.Generic;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Hej.lib;
using Saxon.Hej.z;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;


namespace Saxon.Eej.ee.schema {
    /// 
    /// A set of enumeration facets in a simple type restriction (normally only one of these is used, unless
    /// the simple type is built by extension).
    /// 
    public class EnumerationFacetSet : Facet {
        /// <summary>
        /// Keys are compared by type identity as well as value, so values that are equal but of
        /// different types are treated as distinct entries.
        /// </summary>
        private readonly CustomMap<AtomicSequence, AtomicSequence> typedValues = new CustomMap<AtomicSequence, AtomicSequence>(SimpleTypeIdentityComparison.getInstance());

        /// <summary>
        /// String values keep declaration order and may hold duplicates even when the typed map
        /// collapses them.
        /// </summary>
        private readonly IList<string> stringValues = new List<string>(20);
        /// 
        /// The name of the facet
        /// 
        /// the name of the facet (a constant)
        public override string getName() {
            return "enumeration";
        }
        /// 
        /// Get the string values of the facet
        /// 
        /// the value of the facet
        public IList<string> getStringValues() {
            return stringValues;
        }
        /// 
        /// Add an enumeration value
        /// 
        /// the typed value
        /// the value in its original lexical form
        public void addEnumerationValue(AtomicSequence val, string stringValue) {
            // Each typed value is stored as its own key so getSharedInstance can return the stored
            // instance for an equal value.
            typedValues.put(val, val);
            stringValues.Add(stringValue);
        }
        /// 
        /// Get the value of the facet
        /// 
        /// For an enumeration facet, the value is a space-separated list of the permitted values.
        /// This method returns that value in its original lexical form.
        /// the value of the facet in a unicode string
        public override UnicodeString getValue() {
            UnicodeBuilder ub = new UnicodeBuilder();
            bool first = true;
            foreach (string v in stringValues) {
                if (first) {
                    first = false;
                } else {
                    // Values are joined with ", " for display, not with the single space of the
                    // lexical enumeration list.
                    ub.appendLatin(", ");
                }
                ub.append(v);
            }
            return ub.toUnicodeString();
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
            // also check that all the values of the enumeration type are either in the ValueSpace of the
            // base type or, if the base type is a union, in the ValueSpace of one of its member types
            // We have already checked this for each individual value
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
            // An atomic value is matched as a one-item sequence against the typed values in the
            // set.
            return typedValues.containsKey(value);
        }
        /// 
        /// Test a supplied value to see if it conforms to the facet constraints. This method is called
        /// on a list-valued enumeration facet.
        /// 
        /// the sequence to be tested
        /// true if the value conforms to the constraints
        public override bool testListValue(AtomicSequence value) {
            return typedValues.containsKey(value);
        }

        /// 
        /// Get the shared instance of a string value in the enumeration list
        /// 
        /// the string value
        /// the corresponding string in the facet definition; or the original value itself
        /// if there is no corresponding value
        public string getSharedInstance(string value) {
            foreach (string s in stringValues) {
                if (s.Equals(value)) {
                    return s;
                }
            }
            // A value not in the list is returned unchanged, so callers always get a usable
            // string.
            return value;
        }

        /// 
        /// Get the shared instance of an atomic value in the enumeration list
        /// 
        /// the atomic value
        /// the corresponding value in the facet definition; or the original value itself
        /// if there is no corresponding value
        public AtomicSequence getSharedInstance(AtomicSequence value) {
            // Unlike the string overload, this returns null when the value is not in the set.
            return typedValues.get(value);
        }

        /// 
        /// Serialize as a string
        /// 
        /// the serializer to emit the XML
        public override void serializeFacet(SchemaModelSerializer serializer) {
            foreach (AtomicSequence av in typedValues.values()) {
                serializer.startElement("enumeration");
                bool namespaceSensitive = false;
                foreach (AtomicValue a in av) {
                    // Prefixes used by QName values are declared on the output so the lexical
                    // value can be parsed back with the same bindings.
                    if (a is QualifiedNameValue) {
                        string prefix = ((QualifiedNameValue)a).getPrefix();
                        string uri = ((QualifiedNameValue)a).getNamespaceURI();
                        serializer.declareNamespace(prefix, uri);
                        namespaceSensitive = true;
                    }
                }
                serializer.emitAttribute("value", av.getUnicodeStringValue().ToString());
                if (namespaceSensitive) {
                    // The flag tells a reader that the value must be interpreted with the declared
                    // namespaces.
                    serializer.emitAttribute("namespaceSensitive", "true");
                }
                serializer.endElement();
            }
        }

        /// 
        /// Get the original version of this facet as a function item. In general this is a function
        /// whose arguments are the properties of the component, though in some cases the function also
        /// takes a second argument containing a supporting context.
        /// 
        /// a function item representing the component; or an empty
        /// sequence if the component is internal and therefore private
        public override Hej.om.Function getFacetAsFunctionItem() {
            EnumerationFacetSet facet = this;
            CallableDelegate.Lambda body =
                (context, arguments) => {
                    // The first argument names the property to return; an unknown name yields an
                    // empty sequence.
                    string arg = arguments[0].head().getStringValue();
                    switch (arg) {
                        case "class":
                            return new StringValue(getName());
                        case "implementation":
                            return new ObjectValue<EnumerationFacetSet>(facet);
                        case "value": {
                            IList<AtomicValue> values = new List<AtomicValue>();
                            foreach (string s in stringValues) {
                                values.Add(new StringValue(s));
                            }
                            return new AtomicArray(values);
                        }
                        case "typed-value":
                            return new SimpleArrayItem(new List<GroundedValue>(typedValues.values()));
                        default:
                            return EmptySequence.getInstance();
                    }
                };
            CallableDelegate callable = new CallableDelegate(body);
            return new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }
    }
}
