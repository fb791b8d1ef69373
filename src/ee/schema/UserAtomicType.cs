using Saxon.Eej.config;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej.ee.validate;
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Ejava.lang;
using Saxon.Eej.ee.schema.sdoc;
using System;
using Type = System.Type;

namespace Saxon.Eej.ee.schema
{

	public class UserAtomicType : UserSimpleType, AtomicType
	{

        // A cached reference to the StringConverter used to validate strings against
        // this type, and obtain a typed value.

        private StringConverter stringConverter = null;

        /// <summary>
        /// These are sets of facet classes allowed for each group of primitive types. They are
        /// filled once in the static constructor and shared by all instances.
        /// </summary>
        private static readonly ISet<Type> STRING_FACETS = newFacetSet();
        private static readonly ISet<Type> BOOLEAN_FACETS = newFacetSet();
        private static readonly ISet<Type> ORDERED_FACETS = newFacetSet();
        private static readonly ISet<Type> CALENDAR_FACETS = newFacetSet();
        private static readonly ISet<Type> DECIMAL_FACETS = newFacetSet();

        static UserAtomicType()
        {
            STRING_FACETS.Add(typeof(LengthFacet));
            STRING_FACETS.Add(typeof(MinLengthFacet));
            STRING_FACETS.Add(typeof(MaxLengthFacet));
            STRING_FACETS.Add(typeof(PatternFacet));
            STRING_FACETS.Add(typeof(EnumerationFacet));
            STRING_FACETS.Add(typeof(EnumerationFacetSet));
            STRING_FACETS.Add(typeof(WhitespaceFacet));
            STRING_FACETS.Add(typeof(AssertionFacet));
            STRING_FACETS.Add(typeof(PreprocessFacet));

            BOOLEAN_FACETS.Add(typeof(PatternFacet));
            BOOLEAN_FACETS.Add(typeof(WhitespaceFacet));
            BOOLEAN_FACETS.Add(typeof(AssertionFacet));
            BOOLEAN_FACETS.Add(typeof(PreprocessFacet));

            ORDERED_FACETS.Add(typeof(PatternFacet));
            ORDERED_FACETS.Add(typeof(EnumerationFacet));
            ORDERED_FACETS.Add(typeof(EnumerationFacetSet));
            ORDERED_FACETS.Add(typeof(WhitespaceFacet));
            ORDERED_FACETS.Add(typeof(MinInclusiveFacet));
            ORDERED_FACETS.Add(typeof(MaxInclusiveFacet));
            ORDERED_FACETS.Add(typeof(MinExclusiveFacet));
            ORDERED_FACETS.Add(typeof(MaxExclusiveFacet));
            ORDERED_FACETS.Add(typeof(AssertionFacet));
            ORDERED_FACETS.Add(typeof(PreprocessFacet));

            CALENDAR_FACETS.Add(typeof(PatternFacet));
            CALENDAR_FACETS.Add(typeof(EnumerationFacet));
            CALENDAR_FACETS.Add(typeof(EnumerationFacetSet));
            CALENDAR_FACETS.Add(typeof(WhitespaceFacet));
            CALENDAR_FACETS.Add(typeof(MinInclusiveFacet));
            CALENDAR_FACETS.Add(typeof(MaxInclusiveFacet));
            CALENDAR_FACETS.Add(typeof(MinExclusiveFacet));
            CALENDAR_FACETS.Add(typeof(MaxExclusiveFacet));
            CALENDAR_FACETS.Add(typeof(ExplicitTimezoneFacet));
            CALENDAR_FACETS.Add(typeof(AssertionFacet));
            CALENDAR_FACETS.Add(typeof(PreprocessFacet));

            DECIMAL_FACETS.Add(typeof(TotalDigitsFacet));
            DECIMAL_FACETS.Add(typeof(FractionDigitsFacet));
            DECIMAL_FACETS.Add(typeof(PatternFacet));
            DECIMAL_FACETS.Add(typeof(EnumerationFacet));
            DECIMAL_FACETS.Add(typeof(EnumerationFacetSet));
            DECIMAL_FACETS.Add(typeof(WhitespaceFacet));
            DECIMAL_FACETS.Add(typeof(MinInclusiveFacet));
            DECIMAL_FACETS.Add(typeof(MaxInclusiveFacet));
            DECIMAL_FACETS.Add(typeof(MinExclusiveFacet));
            DECIMAL_FACETS.Add(typeof(MaxExclusiveFacet));
            DECIMAL_FACETS.Add(typeof(AssertionFacet));
            DECIMAL_FACETS.Add(typeof(PreprocessFacet));
        }

        private static ISet<Type> newFacetSet()
        {
            // The initial capacity of 16 covers the largest set, which has twelve entries.
            return new HashSet<Type>(16);
        }
        public UserAtomicType(EnterpriseConfiguration config)
        {
            // The configuration is set at construction, so the logger and other
            // configuration-backed calls have one available.
            this.setConfiguration(config);
        }

        /*@Nullable*/
        private Optional<bool> namespaceSensitive = Optional<bool>.empty();


        // Overriden Methods

        public override bool isAtomicType()
        {
            return true;
        }

        /**
         * Test whether this is a plain type
         *
         * @return true
         */

        public bool isPlainType()
        {
            return true;
        }

        /**
         * Test whether this type is an ID type. This will be true only if the type is derived
         * from xs:ID by restriction, directly or indirectly: it does not apply to types that are
         * constructed by union or list even if one of their member types is an ID.
         *
         * @return true if this type is an ID type
         */

        public override bool isIdType()
        {
            return getBuiltInBaseType().isIdType();
        }

        /**
         * Test whether this type is an IDREF or IDREFS type. This will be true only if the type is
         * derived from xs:IDREF or XS:IDREFS by restriction, directly or indirectly: it does not
         * apply to types that are constructed by union or list even if one of their member types is
         * IDREF or IDREFS.
         *
         * @return true if this type is an IDREF or IDREFS type
         */

        public override bool isIdRefType()
        {
            return getBaseType().isIdRefType();
        }

        /**
         * Return true if this SchemaType is a built-in type defined in XML Schema
         */

        public override bool isBuiltInType()
        {
            return false;
        }



        // From AtomicType

        public string getBasicAlphaCode()
        {
            // The alpha code comes from the built-in base type, so user types share the code of
            // the built-in type they restrict.
            return ((AtomicType)getBuiltInBaseType()).getBasicAlphaCode();
        }

        /**
         * Determine whether this is a primitive type.
         *
         * @return true for the 19 primitive types (listed in XML Schema Part 2,
         *         section 3.2), and also for xs:untypedAtomic; false for all other types.
         */

        public bool isPrimitiveType()
        {
            return false;
        }

        /**
         * Get the UType of this atomic type as defined by the XPath 3.0 specification.
         * This is the type used for static type checking, and differs from the item type
         * in that it covers the whole of a union type as a single UType.
         *
         * @return the UType, a set of primitive item types.
         */

        public UType getUType()
        {
            // The UType is that of the primitive type, so it is the same for every restriction of
            // one primitive.
            return ((AtomicType)getPrimitiveItemType()).getUType();
        }

        /**
         * Ask whether values of this type are ordered. This is defined to be true if the
         * type is any atomic type other than xs:duration, xs:QName, xs:NOTATION, or a type
         * derived by restriction from these types, or xs:error. For user-defined types this
         * is true if the base type is ordered.
         * @param optimistic if true, the function returns false only if it knows for sure that the
         * type is unordered; if false, it returns false if it the type is potentially unordered
         * @return true if values of the type are ordered, as defined above.
         */
        public bool isOrdered(bool optimistic)
        {
            return ((AtomicType)getPrimitiveItemType()).isOrdered(optimistic);
        }

        /**
         * Test whether this Simple Type is an abstract type.
         * This method always returns false (at present, user defined types cannot be abstract)
         *
         * @return true if the type is abstract, otherwise false
         */

        public bool isAbstract()
        {
            return false;
        }

        /**
         * Factory method to get the StringConverter that handles conversion of strings
         * to typed atomic values in this type.
         *
         * @param rules deterimines the rules to be used for special values like "NaN" and "INF"
         * @return the required StringConverter
         */

        public StringConverter getStringConverter(ConversionRules rules)
        {
            // Only the first suitable call builds the converter. Later calls return the cached one
            // even if they pass different rules, unless the rules carry validation parameters (see
            // below).
            if (stringConverter == null)
            {
                StringConverter converter;
                // Types whose primitive is xs:string convert strings directly. A direct
                // restriction of xs:string and a restriction of a derived string type such as
                // xs:token use different converters.
                if (((AtomicType)getPrimitiveItemType()).getFingerprint() == StandardNames.XS_STRING)
                {
                    if (getBuiltInBaseType() == BuiltInAtomicType.STRING)
                    {
                        converter = new StringConverter.StringToStringSubtype(rules, this);
                    }
                    else
                    {
                        converter = new StringConverter.StringToDerivedStringSubtype(rules, this);
                    }
                }
                else
                {
                    // Other types first parse the lexical form with the primitive type's
                    // converter. They then down-cast the primitive value to this type, which is
                    // where this type's facets are applied.
                    StringConverter baseConverter =
                            ((AtomicType)getPrimitiveItemType()).getStringConverter(rules);
                    var downConverter = new Converter.DownCastingConverter(this, rules);
                    converter = new StringConverter.StringToNonStringDerivedType(baseConverter, downConverter);
                }
                // When the rules carry ad-hoc validation parameters, the converter built here
                // reflects them, so it is returned without caching. Otherwise a later caller with
                // different parameters would get a converter built for this call.
                if (rules is ValidationContext && ((ValidationContext)rules).hasValidationParams())
                {
                    return converter; // don't cache it if there is ad-hoc configuration information
                }
                else
                {
                    stringConverter = converter;
                }
            }
            return stringConverter;
        }

        /**
         * Check that this type is validly derived from a given type,
         * following all the rules in XML Schema Part 2, sections 5.14 (Type Derivation OK)
         * and 5.15 (Circular Definitions)
         *
         * @param compiler the schema compiler
         * @return true if the derivation is allowed; otherwise an error is reported and false is returned
         */

        public override bool validate(SchemaCompiler compiler)
        {
            if (!base.validate(compiler))
            {
                return false;
            }
            // A forward-referenced base type may still be an sdoc SimpleTypeDefinition. The
            // reference is redirected to its working type before the primitive type is computed,
            // because the facet check below depends on that primitive type.
            if (getBaseType() is Saxon.Eej.ee.schema.sdoc.SimpleTypeDefinition)
            {
                // This can happen if a union or list type is used as the base type after forward reference.
                Saxon.Hej.type.SimpleType baseWorkingType = ((Saxon.Eej.ee.schema.sdoc.SimpleTypeDefinition)getBaseType()).getWorkingType();
                getBaseTypeReference().setTarget(baseWorkingType);
            }
            var prim = (AtomicType)getPrimitiveItemType();
            /*@Nullable*/
            ISet<Type> legalFacets = null;
            // The primitive type decides which facet classes are legal. Primitives not listed
            // leave the set null, and then any facet at all is rejected.
            switch (prim.getFingerprint())
            {
                case StandardNames.XS_STRING:
                case StandardNames.XS_HEX_BINARY:
                case StandardNames.XS_BASE64_BINARY:
                case StandardNames.XS_ANY_URI:
                case StandardNames.XS_QNAME:
                case StandardNames.XS_NOTATION:
                    legalFacets = STRING_FACETS;
                    break;
                case StandardNames.XS_BOOLEAN:
                    legalFacets = BOOLEAN_FACETS;
                    break;
                case StandardNames.XS_DATE_TIME:
                case StandardNames.XS_TIME:
                case StandardNames.XS_DATE:
                case StandardNames.XS_G_YEAR_MONTH:
                case StandardNames.XS_G_MONTH:
                case StandardNames.XS_G_MONTH_DAY:
                case StandardNames.XS_G_YEAR:
                case StandardNames.XS_G_DAY:
                    legalFacets = CALENDAR_FACETS;
                    break;
                case StandardNames.XS_FLOAT:
                case StandardNames.XS_DOUBLE:
                case StandardNames.XS_DURATION:
                case StandardNames.XS_DAY_TIME_DURATION:
                case StandardNames.XS_YEAR_MONTH_DURATION:
                    legalFacets = ORDERED_FACETS;
                    break;
                case StandardNames.XS_INTEGER:
                case StandardNames.XS_DECIMAL:
                  // for Saxon EE support for TotalDigits and FractionDigits facets
                  legalFacets = DECIMAL_FACETS;
                  break;
                default:
                    // no action
                    break;
            }
            // The extended facet list is checked, so inherited facets are covered too. The first
            // facet outside the legal set is reported and stops the check, so only one error is
            // reported per type.
            foreach (Facet f in getExtendedFacetList())
            {
                // Facets are matched by their exact runtime class. A subclass of a legal facet
                // class is not accepted.
                if (legalFacets == null || !legalFacets.Contains(f.GetType()))
                {
                    compiler.error("The " + f.getName() +
                              " facet is not applicable to types derived from " +
                              prim.getDisplayName(), this);
                    return false;
                }
            }
            return true;
        }

        /*@Nullable*/

        public bool matches(Item item, TypeHierarchy th)
        {
            if (!(item is AtomicValue))
            {
                return false;
            }
            // Only atomic values can match. Nodes and other items are rejected before the subtype
            // test on the value's type annotation.
            return Saxon.Hej.type.Type.isSubType(((AtomicValue)item).getItemType(), this);
        }

        /**
         * Determine whether this user-defined type can be serialized and re-read as a schema
         *
         * @return true if serializable
         */

        public bool isCompilable()
        {
            // Namespace-sensitive base types and types with a preprocess facet are reported as not
            // compilable.
            if (((BuiltInAtomicType)getBuiltInBaseType()).isNamespaceSensitive())
            {
                return false;
            }
            foreach (Facet f in getExtendedFacetList())
            {
                if(f is PreprocessFacet)
                {
                    return false;
                }
            }
            return true;
        }


        /**
         * Validate a primitive atomic value against this type.
         * The value may be a string, in which case it is first converted to
         * an XPath value for the relevant primitive type.
         *
         * @param value   The value to be checked: a string, or an instance of the appropriate XPath value
         *                type: currently one of StringValue, NumericValue, BooleanValue, DateValue,
         *                DateTimeValue, TimeValue, DurationValue, AnyURIValue, HexBinaryValue, Base64BinaryValue,
         *                QNameValue, or NotationValue.
         * @param nsResolver Provides the namespace context required to resolve any namespace-sensitive content
         * @param rules the conversion rules in effect. This supplies the functions to be used for comparing strings,
         *              the implicit timezone, and details of how to analyze special values such as "NaN" and "INF"
         * @return null if validation succeeds, else a ValidationError explaining the problem
         */


        public override ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules)
        {
            StringConverter converter = getStringConverter(rules);
            // Namespace-sensitive types such as those derived from xs:QName or xs:NOTATION cannot
            // be checked without a resolver. Validation is refused rather than guessed.
            if (isNamespaceSensitive())
            {
                if (nsResolver == null)
                {
                    throw new UnsupportedOperationException("Cannot validate a QName without a namespace resolver");
                }

                // The converter returned with the resolver attached is used for this call only;
                // the field is not reassigned.
                converter = (StringConverter)converter.setNamespaceResolver(nsResolver);
            }
            return converter.validate(value);
        }

        public override AtomicValue getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules)
        {
            StringConverter converter = getStringConverter(rules);
            // Unlike validateContent, this passes the resolver on without a null check.
            if (isNamespaceSensitive())
            {
                converter = (StringConverter)converter.setNamespaceResolver(resolver);
            }
            return converter.convertString(value).asAtomic();
        }
        
        public ItemType getPrimitiveItemType()
        {
            // The base type might not be an ItemType, in which case the cast throws and the
            // fallbacks below apply.
            try
            {
                ItemType bat = (ItemType)getBaseType();
                // A plain base type yields its primitive. A non-plain base (a complex type with
                // simple content) makes this type its own primitive item type.
                if (bat.isPlainType())
                {
                    return (AtomicType)bat.getPrimitiveItemType();
                }
                else
                {
                    // complex type with simple content
                    return this;
                }
            }
            catch (InvalidCastException)
            {
                // A type derived directly from xs:anySimpleType, or one whose own fingerprint is a
                // primitive atomic type, is treated as its own primitive. Any other cast failure
                // is logged and rethrown.
                if (getBaseType() == AnySimpleType.getInstance())
                {
                    return this;
                }
                else if (Saxon.Hej.type.Type.isPrimitiveAtomicType(getFingerprint()))
                {
                    return this;
                }
                else
                {
                    getConfiguration().getLogger().info("Internal failure on type " + getDescription());
                    throw;
                }
            }
        }

        public int getPrimitiveType()
        {
            // Atomic bases delegate. Otherwise this type's own fingerprint is returned.
            SchemaType bat = getBaseType();
            if (bat.isAtomicType())
            {
                return ((AtomicType) bat).getPrimitiveType();
            }
            return getFingerprint();
        }

        public override bool isNamespaceSensitive()
        {
            if (!namespaceSensitive.isPresent())
            {
                SimpleType sst = this;
                int bt = sst.getFingerprint();
                // Base types are climbed while the fingerprint exceeds 1023, so the loop stops at
                // the first ancestor whose fingerprint is 1023 or below. Only that fingerprint is
                // compared with xs:QName and xs:NOTATION. A complex base contributes its simple
                // content type.
                while (bt > 1023)
                {
                    SchemaType parent = sst.getBaseType();
                    if (parent is ComplexType)
                    {
                        // If the simple content type cannot be resolved, the method answers true
                        // without caching. A later call therefore tries the walk again.
                        try
                        {
                            sst = ((ComplexType) parent).getSimpleContentType();
                        }
                        catch (MissingComponentException)
                        {
                            // this happens if the simple content is a union containing namespace-sensitive types
                            return true; // conservative answer
                        }
                    }
                    else
                    {
                        sst = (SimpleType) parent;
                    }

                    bt = sst.getFingerprint();
                }

                bool ns = (bt == StandardNames.XS_QNAME || bt == StandardNames.XS_NOTATION);
                // The result is cached after the first full walk. Later changes to the base type
                // chain are not seen.
                namespaceSensitive = Optional<bool>.of(ns);
                return ns;
            }
            else
            {
                return namespaceSensitive.get();
            }
        }

        public PlainType getAtomizedItemType()
        {
            return this;
        }

        public bool isAtomizable(TypeHierarchy th)
        {
            return true;
        }

        /**
         * If this type has an enumeration facet, and if the supplied value is one of the permitted values, then
         * return a shared instance of the value. Otherwise, return the value unchanged.
         *
         * @param value typically obtained from a pool of strings in a schema document being loaded
         * @return a corresponding string taken from the pool of strings in this type's enumeration facet, if there is one
         */
        /*@NotNull*/

        public string getSharedInstance(string value)
        {
            // When no enumeration facet is present, the value is returned unchanged.
            var facet = (EnumerationFacetSet)getFacet(typeof(EnumerationFacetSet));
            if (facet == null)
            {
                return value;
            }
            return facet.getSharedInstance(value);
        }

        /**
         * Get a string representation of the type, in the form of its EQName.
         */

        public override string ToString()
        {
            return getTypeName().getEQName();
        }

        public string toExportString()
        {
            if (isAnonymousType())
            {
                // An anonymous type has no name to export. The nearest named ancestor's export
                // string is used instead.
                SchemaType nameSource = TypeHierarchy.getNearestNamedType(this);
                return ((AtomicType)nameSource).toExportString();
            }
            return ToString();
        }

        public override int GetHashCode()
        {
            // The hash code is the fingerprint, so types with equal fingerprints hash alike.
            return getFingerprint();
        }

        /**
         * Validate a primitive atomic value against this type, including checking against facets.
         * The value may be a string, in which case it is first converted to
         * an XPath value for the relevant primitive type.
         * @param primValue The value to be checked if appropriate
         * @param lexicalValue the value to be checked
         * @param rules the conversion rules in effect. This supplies the functions to be used for
         *              comparing strings, and the implicit timezone, and details of how to
         *              analyze special values such as "NaN" and "INF"
         * @return null if validation succeeds, else a ValidationError explaining the problem
         */

        public ValidationFailure validate(AtomicValue primValue, UnicodeString lexicalValue, ConversionRules rules)
        {
            var biat = (BuiltInAtomicType)getBuiltInBaseType();
            // A non-primitive built-in base has its own constraints. These are checked first, and
            // their failure is returned before this type's facets are examined.
            if (!biat.isPrimitiveType())
            {
                ValidationFailure err = biat.validate(primValue, lexicalValue, rules);
                if (err != null)
                {
                    return err;
                }
            }
            // The extended facet list includes facets inherited from user-defined ancestors as
            // well as this type's own facets.
            return checkAgainstFacets(primValue, lexicalValue, getExtendedFacetList(), rules);
        }


        // From SchemaComponent

        protected internal override void serializeVariety(SchemaModelSerializer serializer)
        {
            serializer.emitAttribute("variety", "atomic");
            // The primitive type is referenced by name with a "#" prefix in the serialized model.
            serializer.emitAttribute("primitiveType", "#" + ((AtomicType)getPrimitiveItemType()).getName());
        }

        /**
         * Get the list of plain types that are members of the union. The method
         * should not be used unless it has first been confirmed that this
         * datatype is a union type.
         *
         * @return for the case of a union type, the list of plain types in the transitive
         *         membership. Otherwise, null.
         */

        public IList<PlainType> getPlainMemberTypes()
        {
            // An atomic type is its own single member, so this is a one-element list rather than
            // null.
            return Collections.singletonList<PlainType>(this);
        }

        /**
         * Get the genre of this type
         *
         * @return {@link Genre#ATOMIC}
         */

        /*@NotNull*/
        public virtual Genre getGenre()
        {
            return Genre.ATOMIC;
        }

        /**
         * Return the type annotation code for the related primitive type
         *
         * @return the built in atomic type
         */

        /*@NotNull*/
        public virtual BuiltInAtomicType getPrimitiveAtomicType()
        {
            return (BuiltInAtomicType)(AtomicType)getPrimitiveItemType();
        }

        /*@NotNull*/

        public virtual Optional<String> explainMismatch(Item item, TypeHierarchy th)
        {
            return Optional<String>.empty();
        }

        public virtual double getDefaultPriority()
        {
            // Types whose basic alpha code is "A" get priority 0.0 and skip the walk.
            if (getBasicAlphaCode().Equals("A"))
            {
                return 0.0;
            }
            else
            {
                double result = 1.0;
                SchemaType st = this;
                // The do-while halves at least once and follows base types until it reaches
                // xs:anyAtomicType. Every chain must therefore reach that type. For example, a
                // direct restriction of xs:integer walks this type, then xs:integer, then
                // xs:decimal. That gives 0.5^3 = 0.125 and a priority of 0.875. Each further level
                // of derivation moves the priority closer to 1 without reaching it.
                do
                {
                    result *= 0.5;
                    st = st.getBaseType();
                } while (st != BuiltInAtomicType.ANY_ATOMIC);
                return (1 - result);
            }
        }

        public virtual double getNormalizedDefaultPriority()
        {
            // This maps the default priority from the range [0, 1) onto [0.5, 1). For example,
            // 0.875 becomes 0.9375 and 0.0 becomes 0.5.
            return (getDefaultPriority() + 1) / 2;
        }

        /**
         * Return the full alphanumeric code for this type, which is the same
         * as its basic alphanumeric code
         */

        /*@NotNull*/

        public virtual string getFullAlphaCode()
        {
            return getBasicAlphaCode();
        }
    }

}
