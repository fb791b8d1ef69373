using System;
using Saxon.Hej.str;
using Saxon.Ejava.lang;
using Saxon.Eej.config;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.schema {
    /// 
    /// A constraining facet in a simple type restriction (or simpleContent restriction).
    /// 
    public abstract class Facet {
        public const int PRESERVE = Saxon.Hej.value.Whitespace.PRESERVE, REPLACE = Saxon.Hej.value.Whitespace.REPLACE, COLLAPSE = Saxon.Hej.value.Whitespace.COLLAPSE;
        /// <summary>
        /// The leading underscore is needed because "fixed" is a C# keyword.
        /// </summary>
        private bool _fixed;
        private string message;
        /// 
        /// The name of the facet
        /// 
        /// the name of the facet as a string
        public abstract String getName();
        /// 
        /// Set whether this facet is fixed (cannot be overridden in a derived type)
        /// 
        /// true if the value of this facet cannot be overridden
        public void setFixed(bool _fixed) {
            this._fixed = _fixed;
        }
        /// 
        /// Determine whether the value of this facet can be overridden in a derived type
        /// 
        /// true if this facet is fixed
        public bool isFixed() {
            return _fixed;
        }
        /// 
        /// Determine whether the facet is constraining. The whiteSpace facet is non-constraining, which means
        /// that in a type-derivation, whiteSpace can be supplied even if there is no base type defining a value
        /// for the whiteSpace facet
        /// 
        /// true if this facet is a constraining facet, false if it is non-constraining
        public virtual bool isConstraining() {
            return true;
        }
        /// 
        /// Set the message to be output when validation fails for this facet
        /// 
        /// The message to be output when the facet is not followed
        public void setMessage(string message) {
            this.message = message;
        }
        /// 
        /// Get the message supplied for this facet
        /// 
        /// the message, which may be null
        public string getMessage() {
            return message;
        }
        /// 
        /// Get the name of the constraint to be used for error messages when validation fails against this facet
        /// 
        /// the name of the constraint defined in the schema specification. The default
        /// implementation is "cvc-" + name
        /// 
        public virtual string getConstraintName() {
            // For example, a facet named "length" gives "cvc-length-valid".
            return "cvc-" + getName() + "-valid";
        }
        /// 
        /// Get the value of the facet as an integer
        /// 
        /// the value of the facet in an integer. The default implementation throws an IllegalArgumentException.
        /// 
        public virtual long toLong() {
            // Parses the lexical value, so this throws a FormatException for facets whose value is
            // not an integer.
            return long.Parse(getValue().ToString());
        }
        /// 
        /// Get the value of the facet
        /// 
        /// the value of the facet in a unicode string
        public abstract UnicodeString getValue();
        /// 
        /// Check for allowable values of the facet (that is the values in any base types
        /// are a subset of this one)
        /// 
        /// the type against which the facet value is to be tested
        /// the base type
        /// the schema compiler
        /// SchemaException if the facet checking fails for any reason, including when the value of the facet does
        ///                        not fall within the value space of the base type
        public virtual void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler) {
        }
        /// 
        /// Ask whether this facet is newly defined, or overrides a definition in the base type
        /// 
        /// the base simple type
        /// true if the base type contains no facet of the same kind; or if it does contain one, and
        /// its value is different
        public bool isNewlyIntroduced(SimpleType @base) {
            System.Type facetClass = GetType();
            if (@base is UserSimpleType) {
                Facet baseFacet = ((UserSimpleType)@base).getFacet(facetClass);
                // Facets are compared by lexical value, so "5" and "05" count as different even if
                // they mean the same number.
                return baseFacet == null || !getValue().Equals(baseFacet.getValue());
            } else {
                // Built-in base types are not searched, so every facet on them counts as newly
                // introduced.
                return true;
            }
        }

        /// 
        /// Test a supplied value to see if it conforms to the facet constraints. This method is called
        /// on a list-valued facet or if the parent type is a list
        /// 
        /// the sequence to be tested
        /// true if the value conforms to the constraints
        /// UnsupportedOperationException for a facet that cannot be applied to a list-type (not every
        ///                                        facet is applicable)
        public virtual bool testListValue(AtomicSequence value) {
            // Facets that can apply to lists must override this; the default rejects every list
            // value.
            throw new UnsupportedOperationException("The " + getName() + " facet is not applicable to list values");
        }

        /// 
        /// Test whether a sequence of atomic values satisfies a length facet. This checks the constraints imposed
        /// by the itemType attribute and the xs:list element.
        /// 
        /// the sequence to be tested (not necessarily an instance of this type, the
        /// method does not check this)
        /// the length of the sequence
        /// true if the value conforms to the constraints
        public virtual bool testLength(int count) {
            return true;
        }

        /// 
        /// Get the whitespace normalization action requested by this facet
        /// 
        /// the action code; the default is to preserve whitespace
        public virtual int getWhitespaceAction() {
            return 0;
        }
        /// 
        /// Serialize as a string
        /// 
        /// the serializer to emit the XML
        public virtual void serializeFacet(SchemaModelSerializer serializer) {
            serializer.startElement(getName());
            // The element is started before the null check, so a facet with no value leaves a
            // partly written element behind the exception.
            if (getValue() == null) {
                throw new NullPointerException(
                        "*** Facet " + getName() + " has no value");
            }
            serializer.emitAttribute("value", getValue() + "");
            if (isFixed()) {
                serializer.emitAttribute("fixed", "true");
            }
            if (message != null) {
                serializer.emitAttribute("message", message);
            }
            // Only pattern facets carry flags, and an empty flags string is omitted.
            if (this is PatternFacet) {
                string flagsValue = ((PatternFacet)this).getFlags();
                if (flagsValue != null && flagsValue.Length != 0) {
                    serializer.emitAttribute("flags", flagsValue);
                }
            }
            serializer.endElement();
        }

        /// <summary>
        /// Assertion and explicitTimezone exist only in XSD 1.1, so they are recognised only when
        /// xsdVersion is 11.
        /// </summary>
        public static bool isFacetName(string name, int xsdVersion) {
            return "enumeration".Equals(name) ||
            "length".Equals(name) ||
            "pattern".Equals(name) ||
            "maxExclusive".Equals(name) ||
            "minExclusive".Equals(name) ||
            "maxInclusive".Equals(name) ||
            "minInclusive".Equals(name) ||
            "maxLength".Equals(name) ||
            "minLength".Equals(name) ||
            "maxScale".Equals(name) ||
            "minScale".Equals(name) ||
            "whiteSpace".Equals(name) ||
            "totalDigits".Equals(name) ||
            "fractionDigits".Equals(name) ||
            ("assertion".Equals(name) && xsdVersion == 11) ||
            ("explicitTimezone".Equals(name) && xsdVersion == 11);
        }

        public static Facet makeFacet(string name, string value, EnterpriseConfiguration config, NamespaceResolver resolver) {
            switch (name) {
                case "pattern": {
                    PatternFacet pf = new PatternFacet(config);
                    pf.setValue(value);
                    return pf;
                }

                case "enumeration": {
                    EnumerationFacet ef = new EnumerationFacet();
                    ef.setValue(value);
                    // The resolver is kept so QName and NOTATION enumeration values can be
                    // interpreted later.
                    ef.setNamespaceContext(resolver);
                    return ef;
                }

                case "length": {
                    LengthFacet lf = new LengthFacet();
                    lf.setValue(value);
                    return lf;
                }

                case "minLength": {
                    MinLengthFacet mnl = new MinLengthFacet();
                    mnl.setValue(value);
                    return mnl;
                }

                case "maxLength": {
                    MaxLengthFacet mxl = new MaxLengthFacet();
                    mxl.setValue(value);
                    return mxl;
                }

                case "minInclusive": {
                    MinInclusiveFacet mni = new MinInclusiveFacet();
                    mni.setValue(value);
                    return mni;
                }

                case "maxInclusive": {
                    MaxInclusiveFacet mxi = new MaxInclusiveFacet();
                    mxi.setValue(value);
                    return mxi;
                }

                case "minExclusive": {
                    MinExclusiveFacet mne = new MinExclusiveFacet();
                    mne.setValue(value);
                    return mne;
                }

                case "maxExclusive": {
                    MaxExclusiveFacet mxe = new MaxExclusiveFacet();
                    mxe.setValue(value);
                    return mxe;
                }

                case "totalDigits": {
                    TotalDigitsFacet td = new TotalDigitsFacet();
                    td.setValue(value);
                    return td;
                }

                case "fractionDigits": {
                    FractionDigitsFacet fd = new FractionDigitsFacet();
                    fd.setValue(value);
                    return fd;
                }

                case "explicitTimezone": {
                    ExplicitTimezoneFacet etz = new ExplicitTimezoneFacet();
                    etz.setValue(value);
                    return etz;
                }

                case "whiteSpace": {
                    WhitespaceFacet ws = new WhitespaceFacet();
                    ws.setValue(value);
                    return ws;
                }

                // "order" and "distinct" can be built here although isFacetName does not recognise
                // them.
                case "order": {
                    OrderFacet ord = new OrderFacet();
                    ord.setValue(value);
                    return ord;
                }

                case "distinct": {
                    DistinctFacet dis = new DistinctFacet();
                    dis.setValue(value);
                    return dis;
                }

                default:
                    // Any name outside these cases is reported as a schema error, including the
                    // names recognised by isFacetName that have no case here.
                    throw new SchemaException("Unknown facet: " + name);
            }
        }
        /// <summary>
        /// The method tests that a supplied value, which is always an instance of the base
        /// simple type, satisfies this facet - or in the case of a plural facet.
        /// such as pattern or enumeration, satisfies at least one of the permitted
        /// values of the facet
        /// </summary>
        /// <param name="value"> the AtomicValue to be tested</param>
        /// <returns> true if the value conforms to the restriction imposed by this facet</returns>
        /// <exception cref="IllegalArgumentException">if the supplied AtomicValue is not an instance of the base type for this
        ///                                  facet, or if it is not an atomic value </exception>
        public abstract bool testAtomicValue(Hej.value.AtomicValue value);

        /// 
        /// Get the original version of this facet as a function item. In general this is a function
        /// whose arguments are the properties of the component, though in some cases the function also
        /// takes a second argument containing a supporting context.
        /// 
        /// a function item representing the component; or an empty
        /// sequence if the component is internal and therefore private
        public abstract Hej.om.Function getFacetAsFunctionItem();


    }
}
